/*
 * Runs the main window's background work: hotkey commands, label-availability polling, barcode
 * label images, the settings file and self-update. Hotkey commands wait in queueCommandHook until
 * a timer tick drains them into OnOff (toggles recognition) or printLast (reprints the last
 * number). GenerateCode128Barcode renders a Code 128 or QR image with ZXing, then addTextToBottom
 * and addTextToTop add captions on a white canvas. Settings live in the shared dataSafe
 * dictionary, which loadSafeDict and saveSafeDict read from and write to one file under local
 * application data; readConfig copies it into fields and controls. Update checks compare a
 * downloaded "major.minor" string with the assembly version; when it is newer, update writes the
 * embedded updater to a temp .exe, starts it and exits the process.
 */
using Newtonsoft.Json.Linq;
using Notification.Wpf;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using BarcodeWriter = ZXing.BarcodeWriter;
using NotificationType = Notification.Wpf.NotificationType;
using ComboBox = System.Windows.Controls.ComboBox;
using Window = System.Windows.Window;

namespace Ixnetix
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Drains the whole queue on each tick, running commands in the order they were queued; any
        /// value other than OnOff or PrintLast is dequeued and dropped. If a command throws, the
        /// drain stops for this tick, and commands still queued wait for the next tick.
        /// </summary>
        private void TimerHookCommand_Tick(object sender, EventArgs e)
        {
            ENUM_COMMAND enum_hook;
            try
            {
                while (true)
                {
                    // The emptiness check comes before Dequeue, so Dequeue is never called on an
                    // empty queue; it is also the loop's only exit.
                    if (queueCommandHook.Count == 0)
                        break;
                    enum_hook = queueCommandHook.Dequeue();
                    switch (enum_hook)
                    {
                        case ENUM_COMMAND.OnOff:
                            OnOff(); break;
                        case ENUM_COMMAND.PrintLast:
                            printLast(); break;

                    }
                }
            }
            catch (Exception ex)
            {
                Log("TimerHookCommand_Tick exception: " + ex.Message);
            }

        }
        /// <summary>
        /// Only payloads that are Exception objects are reported; anything else is ignored. The
        /// message is logged first, then the stack trace from traceException, and finally a modal
        /// error box is shown.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex == null) return;

            Log("Произошло необработанное исключение:\n\n" + ex.Message);
            Log(traceException(ex));
            System.Windows.MessageBox.Show("Произошло необработанное исключение:\n\n" + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// checkForcedUpdate is async void, so each tick returns before the download finishes, and
        /// a slow server can leave several checks running at once.
        /// </summary>
        private void TimerUpdateForcedCheck_Tick(object sender, EventArgs e)
        {
            checkForcedUpdate();
        }

        /// <summary>
        /// saveSettings reloads the file and rewrites it in full for every value change, so each
        /// step of the numeric control costs one file read and one file write.
        /// </summary>
        private void NumericCorrectMarginLeftRight_shtrih_ValueChanged(object sender, EventArgs e)
        {

            leftRightOtstupBarCode = numericCorrectMarginLeftRight_shtrih.Value;
            regenerateBarCodePreview();
            saveSettings("leftRightOtstupBarCode", leftRightOtstupBarCode.ToString());
        }

        /// <summary>
        /// The timer is stopped while the request is awaited, so a slow server cannot start
        /// overlapping requests. The finally block restarts it on every path, including the early
        /// return on a transport error. An empty body, an "error" key in the reply or unparsable
        /// JSON all throw into the catch, which only logs.
        /// </summary>
        private async void TimerUpdateEtiketka_Tick(object sender, EventArgs e)
        {
            timerUpdateEtiketka.Stop();
            try
            {
                // The result is a pair: Item1 is the response body and Item2 is an error text that
                // is empty on success.
                var response = await SendRequestBasicAuthorize("GET", "user-pvz/pvz/list/" + pvz_id, "", null);
                var content = response.Item1;
                var error = response.Item2;
                if (error.Length > 0)
                {
                    Log("timerUpdateEtiketka error : " + error);
                    return;
                }
                if (content.Length == 0)
                {
                    throw new Exception("Incorrent server empty answer: " + content);
                }
                Log(content);
                JObject jsonObject = JObject.Parse(content);
                if (jsonObject.ContainsKey("error"))
                {
                    throw new Exception(string.Format("Error: {0} Body response: {1}", jsonObject["error"], content));
                }
                // If the reply has no available_label key, the indexer gives null and ToString
                // throws; the catch below logs it and the label display is left as it was.
                updateLabelAvailable(jsonObject["available_label"].ToString());
            }
            catch (Exception ex) { 
                // Login name and exception message are logged together so a failed poll can be
                // tied to the account that made it.
                Log("TimerUpdateEtiketka_Tick incomplete " + username + " AdditionalData " + ex.Message);
                Log(traceException(ex));
            }
            finally
            {
                Log("TimerUpdateEtiketka_Tick complete");
                timerUpdateEtiketka.Start();
            }
        }



        /// <summary>
        /// Builds a new bitmap of the same size in which each RGB channel is replaced by 255 minus
        /// its value; for example (10, 200, 255) becomes (245, 55, 0). The three-argument FromArgb
        /// makes every output pixel fully opaque. The source bitmap is left unchanged and not
        /// disposed, so the caller owns both bitmaps.
        /// </summary>
        private Bitmap InvertImage(Bitmap original)
        {
            Bitmap newImage = new Bitmap(original.Width, original.Height);

            for (int x = 0; x < original.Width; x++)
            {
                for (int y = 0; y < original.Height; y++)
                {
                    Color pixel = original.GetPixel(x, y);
                    Color newPixel = Color.FromArgb(255 - pixel.R, 255 - pixel.G, 255 - pixel.B);
                    newImage.SetPixel(x, y, newPixel);
                }
            }

            return newImage;
        }

        /// <summary>
        /// Makes a two-colour mask. Pixels close to replaceColorString are painted colorString, and
        /// every other pixel is painted black. Closeness needs each of R, G and B to differ by
        /// strictly less than fixedBetweenValue. With the default 7, a difference of 6 matches and
        /// 7 does not; for "#FF0000", the pixel (250, 3, 0) has differences 5, 3 and 0 and is
        /// recoloured.
        /// </summary>
        private Bitmap replaceColor(Bitmap original, string colorString, string replaceColorString, int fixedBetweenValue = 7)
        {

            Bitmap newImage = new Bitmap(original.Width, original.Height);

            Color newBaseColor = System.Drawing.ColorTranslator.FromHtml(colorString);

            Color colorReplace = System.Drawing.ColorTranslator.FromHtml(replaceColorString);

            int width = original.Width;
            int height = original.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Color pixel = original.GetPixel(x, y);
                    // Math.Abs makes the test symmetric, so the operand order (pixel minus colour,
                    // or the reverse) does not change the result.
                    if (Math.Abs(pixel.R - colorReplace.R) < fixedBetweenValue && Math.Abs(colorReplace.B - pixel.B) < fixedBetweenValue && Math.Abs(colorReplace.G - pixel.G) < fixedBetweenValue)
                    {
                        newImage.SetPixel(x, y, newBaseColor);
                    }
                    else
                    {
                        newImage.SetPixel(x, y, Color.Black);
                    }
                }
            }

            return newImage;
        }

        /// <summary>
        /// Same tolerance test as replaceColor with the opposite background. Pixels close to
        /// targetColorString become replacedColorString, and all other pixels become white rather
        /// than black.
        /// </summary>
        private Bitmap replaceColorImageTarget(Bitmap original, string targetColorString, string replacedColorString, int fixedBetweenValue = 7)
        {
            Bitmap newImage = new Bitmap(original.Width, original.Height);

            Color newColorTarget = System.Drawing.ColorTranslator.FromHtml(targetColorString); ;

            Color replacedColor = System.Drawing.ColorTranslator.FromHtml(replacedColorString); ;

            int width = original.Width;
            int height = original.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Color pixel = original.GetPixel(x, y);
                    if (Math.Abs(pixel.R - newColorTarget.R) < fixedBetweenValue && Math.Abs(newColorTarget.B - pixel.B) < fixedBetweenValue && Math.Abs(newColorTarget.G - pixel.G) < fixedBetweenValue)
                    {
                        newImage.SetPixel(x, y, replacedColor);
                    }
                    else
                    {
                        newImage.SetPixel(x, y, Color.White);
                    }
                }
            }

            return newImage;
        }

        /// <summary>
        /// Keeps only pixels close to replaceColorString and paints them exactly that colour, which
        /// removes small shade differences; every other pixel becomes black. The tolerance rule is
        /// the same strict per-channel test as in replaceColor.
        /// </summary>
        private Bitmap replaceColorImage(Bitmap original, string colorString, string replaceColorString, int fixedBetweenValue = 7)
        {
            Bitmap newImage = new Bitmap(original.Width, original.Height);

            Color colorReplace = System.Drawing.ColorTranslator.FromHtml(replaceColorString);
            int width = original.Width;
            int height = original.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Color pixel = original.GetPixel(x, y);
                    if (Math.Abs(pixel.R - colorReplace.R) < fixedBetweenValue && Math.Abs(colorReplace.B - pixel.B) < fixedBetweenValue && Math.Abs(colorReplace.G - pixel.G) < fixedBetweenValue)
                    {
                        newImage.SetPixel(x, y, colorReplace);
                    }
                    else
                    {
                        newImage.SetPixel(x, y, Color.Black);
                    }
                }
            }

            return newImage;
        }

        /// <summary>
        /// Puts the text in a band above the image. The band's height is the measured text height,
        /// and the canvas also grows by that same amount in width. The original is centred
        /// horizontally below the band, and the text is centred inside the band. Example: a 200x100
        /// image with text 18 px high gives a 218x118 canvas, with the image drawn at (9, 18).
        /// </summary>
        private Bitmap addTextToTop(Bitmap existingImage, string text, int fontSize)
        {
            Font font = new System.Drawing.Font("Arial", fontSize);
            Brush brush = new SolidBrush(System.Drawing.Color.Black);

            // Создаем формат строки для выравнивания текста по центру
            StringFormat stringFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };

            // Вычисляем размеры текста
            SizeF textSize;
            // The text is measured with a Graphics made from the source image, so the measurement
            // uses that image's resolution.
            using (Graphics measureGraphics = Graphics.FromImage(existingImage))
                textSize = measureGraphics.MeasureString(text, font);

            // Adding the text height to the width as well leaves a margin of half the text height
            // on each side of the image.
            int newWidth = existingImage.Width + (int)textSize.Height;
            int newHeight = existingImage.Height + (int)textSize.Height;

            // Создаем новое изображение с увеличенными размерами
            Bitmap newImage = new Bitmap(newWidth, newHeight);

            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                // Заливаем фон нового изображения белым цветом
                using (Brush backgroundBrush = new SolidBrush(System.Drawing.Color.White))
                    graphics.FillRectangle(backgroundBrush, 0, 0, newImage.Width, newImage.Height);

                // Вычисляем координаты для расположения существующего изображения по центру
                int xPosition = newImage.Width / 2 - existingImage.Width / 2;


                // Рисуем существующее изображение на новом изображении
                graphics.DrawImage(existingImage, new System.Drawing.Point(xPosition, (int)textSize.Height));

                // Рисуем текст на новом изображении с выравниванием по центру
                graphics.DrawString(text, font, brush, new RectangleF(0, 0, newImage.Width, (int)textSize.Height), stringFormat);
            }
            // The font, brush and format are created outside using blocks, so they are disposed
            // here by hand once drawing is done.
            font.Dispose();
            brush.Dispose();
            stringFormat.Dispose();

            return newImage;
        }
        /// <summary>
        /// Puts the text in a band at the bottom of a canvas. The canvas is the size of the source
        /// image, or wider when the text needs it (text width plus 5 px). The image is scaled into
        /// the space left above the band. The source bitmap is not disposed here;
        /// GenerateCode128Barcode disposes it after the call.
        /// </summary>
        private Bitmap addTextToBottom(Bitmap existingImage, string text, int fontSize)
        {
            Font font = new System.Drawing.Font("Arial", fontSize);
            Brush brush = new SolidBrush(System.Drawing.Color.Black);

            // Создаем формат строки для выравнивания текста по центру
            StringFormat stringFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };

            // Вычисляем размеры текста
            SizeF textSize;
            using (Graphics measureGraphics = Graphics.FromImage(existingImage))
                textSize = measureGraphics.MeasureString(text, font);

            int newWidth = existingImage.Width;
            // Widening only when the measured text is wider than the image keeps long captions
            // from being clipped at the sides.
            if ((int)textSize.Width > newWidth)
            {
                newWidth = (int)textSize.Width + 5;
            }
            int newHeight = existingImage.Height;
            if ((int)textSize.Height > newWidth)
            {
                newHeight = (int)textSize.Height;
            }

            // Создаем новое изображение с увеличенными размерами
            Bitmap newImage = new Bitmap(newWidth, newHeight);

            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                // Заливаем фон нового изображения белым цветом
                using (Brush backgroundBrush = new SolidBrush(System.Drawing.Color.White))
                    graphics.FillRectangle(backgroundBrush, 0, 0, newImage.Width, newImage.Height);

                int resultX;
                int resultY;
                // Рассчитываем соотношение сторон исходного изображения

                double originalRatio = (double)existingImage.Width / existingImage.Height;

                int targetWidth = newWidth;
                // The image area is the canvas height minus the text band, so the barcode shrinks
                // vertically to make room for the caption.
                int targetHeight = newHeight - (int)textSize.Height;

                // Если ширина целевого изображения соотносится с высотой пропорционально,
                // то масштабируем по ширине, иначе - по высоте
                if (originalRatio > (double)targetWidth / targetHeight)
                {
                    resultX = targetWidth;
                    resultY = (int)(targetWidth / originalRatio);
                }
                else
                {
                    resultX = (int)(targetHeight * originalRatio);
                    resultY = targetHeight;

                }

                graphics.InterpolationMode = InterpolationMode.High;
                // Index 0 is the Code 128 type in GenerateCode128Barcode. Its bars are stretched
                // to the full canvas width, and only the height follows the fitted size. The other
                // type keeps its aspect ratio and is centred; in the example above it is drawn
                // 280x280 at x = 150 - 140 = 10.
                if (point.comboBox_typeShtrih.SelectedIndex == 0)
                {
                    graphics.DrawImage(existingImage, 0, 0, newWidth, resultY);
                }
                else
                {
                    graphics.DrawImage(existingImage, newWidth / 2 - resultX / 2, 0, resultX, resultY);

                }

                // Рисуем текст на новом изображении с выравниванием по центру
                graphics.DrawString(text, font, brush, new RectangleF(0, newHeight - textSize.Height, newImage.Width, (int)textSize.Height), stringFormat);
            }
            font.Dispose();
            brush.Dispose();
            stringFormat.Dispose();

            return newImage;
        }
        /// <summary>
        /// Picks Code 128 when point.comboBox_typeShtrih has index 0 and QR for any other index,
        /// then renders the data at the requested pixel size without a quiet zone. The data text is
        /// added as a caption below the symbol. When toggleSwitch_Vozvrat is on, the mark is also
        /// added above. On any failure the error is shown and a blank 10x10 bitmap is returned, so
        /// callers always receive a bitmap.
        /// </summary>
        public Bitmap GenerateCode128Barcode(string data, int width = 300, int height = 300)
        {
            try
            {
                BarcodeWriter writer = new BarcodeWriter();

                ZXing.Common.EncodingOptions options = new ZXing.Common.EncodingOptions();
                options.Width = width;
                options.Height = height;
                // NoPadding together with a zero margin lets the symbol fill the requested width
                // and height instead of being inset by ZXing's default quiet zone.
                options.NoPadding = true;
                options.Margin = 0;

                // PureBarcode stops ZXing from drawing its own human-readable line, so the only
                // caption is the one that addTextToBottom draws.
                options.PureBarcode = true;
                // QR-код кириллицы читается только в UTF-8 (по умолчанию ZXing берёт ISO-8859-1).
                options.Hints[ZXing.EncodeHintType.CHARACTER_SET] = "UTF-8";

                if (point.comboBox_typeShtrih.SelectedIndex == 0)
                {
                    writer.Format = ZXing.BarcodeFormat.CODE_128;
                }
                else
                {
                    writer.Format = ZXing.BarcodeFormat.QR_CODE;
                }
                writer.Options = options;

                // Write throws when the data cannot be encoded in the chosen format, for example
                // characters outside what Code 128 supports; the catch below turns that into the
                // message box.
                var bitmap = writer.Write(data);
                // Text is added below first and the "В-Т" mark above afterwards, so for returns
                // the mark sits on top of the caption and barcode. Each replaced bitmap is disposed.
                using (Bitmap barcode = bitmap)
                    bitmap = addTextToBottom(barcode, data, point.fontSize);


                if (toggleSwitch_Vozvrat.IsChecked.Value)
                {
                    using (Bitmap withCaption = bitmap)
                        bitmap = addTextToTop(withCaption, "В-Т", point.fontSize);
                }
                return (bitmap);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Строка для генерации должна содержать только ASCII символы " + ex.Message);
                // The blank placeholder keeps the print and preview paths running after the
                // message box has been closed.
                return new Bitmap(10, 10);

            }
        }

        /// <summary>
        /// Deletes the settings file and writes a new one from the in-memory dataSafe, with mode
        /// set to 1 and Tutorial set to false. Keys already held in memory are kept, so this resets
        /// those two keys rather than clearing everything. After a successful write it calls
        /// readConfig, which now finds the file and applies it. On failure the user is told and the
        /// program goes on with settings held only in memory.
        /// </summary>
        private void restoreConfig()
        {
            Log("Restore config");

            try
            {

                string basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyCell");
                Log("Path: " + basePath);
                // CreateDirectory does nothing when the folder already exists, so it is safe to
                // call on every restore.
                Directory.CreateDirectory(basePath);
                customConfigPath = System.IO.Path.Combine(basePath, filenameConfig);
                Log("customConfigPath: " + customConfigPath);
                if (System.IO.File.Exists(customConfigPath))
                {
                    System.IO.File.Delete(customConfigPath);
                }

                // Values are stored as strings because every entry in dataSafe is a string and is
                // parsed back when read.
                dataSafe["mode"] = 1.ToString();
                dataSafe["Tutorial"] = false.ToString();
                saveSafeDict();
                // saveSafeDict logs and swallows its own exceptions, so checking that the file now
                // exists is the only way to tell that the write failed.
                if (!System.IO.File.Exists(customConfigPath))
                    throw new IOException("файл настроек " + customConfigPath + " не записан");
                readConfig();
                Log("Restore config Complete");
            }
            catch (Exception e)
            {
                Log("Restore config Exception " + e.Message);
                System.Windows.Forms.MessageBox.Show("Восстановление настроек прошло неудачно, исключение : " + e.Message + ". Работа программы возможна, сохранение настроек не гарантируется.");
            }
        }

        /// <summary>
        /// Brings the F4/F5 radio buttons and the resume-button text in line with buttonStart. A
        /// buttonStart that is neither VK_F4 nor VK_F5 leaves the UI as it was. Each radio button
        /// is assigned only when its state actually differs.
        /// </summary>
        private void updateStateButtonStartRadioButton()
        {
            if (buttonStart == VK_F4)
            {
                if (radioButton_F4.IsChecked != true)
                {
                    radioButton_F4.IsChecked = true;
                }
                if (radioButton_F5.IsChecked != false)
                {
                    radioButton_F5.IsChecked = false;
                }
                button_startAutoFind.Text = "Возобновить программу - F4";
            }
            else
            if (buttonStart == VK_F5)
            {
                if (radioButton_F4.IsChecked != false)
                {
                    radioButton_F4.IsChecked = false;
                }
                if (radioButton_F5.IsChecked != true)
                {
                    radioButton_F5.IsChecked = true;
                }
                button_startAutoFind.Text = "Возобновить программу - F5";
            }
        }


        /// <summary>
        /// Same sync for the print-last hotkey, choosing between F6 and F9. Here the radio buttons
        /// are assigned unconditionally, and any other key code leaves the UI untouched.
        /// </summary>
        private void updateStateButtonPrintLastRadioButton()
        {
            if (buttonPrintLast == VK_F6)
            {
                radioButton_F6.IsChecked = true;
                radioButton_F9.IsChecked = false;
                textBlock_printLast.Text = "Печать последнего распознанного номера - F6";
            }
            else
            if (buttonPrintLast == VK_F9)
            {
                radioButton_F6.IsChecked = false;
                radioButton_F9.IsChecked = true;
                textBlock_printLast.Text = "Печать последнего распознанного номера - F9";
            }
        }
        /// <summary>
        /// Loads the settings dictionary and applies each known key to a field or control. Every
        /// key is optional, and a number or boolean that fails to parse is skipped, leaving the
        /// field's current value. Interval, WBMinimalValue and isRemoteOcr may be written back at
        /// once through saveSettings. The method ends with the daily update check and a
        /// forced-update check.
        /// </summary>
        private void readConfig()
        {
            Log("Read config");

            string basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyCell");
            Directory.CreateDirectory(basePath);
            customConfigPath = System.IO.Path.Combine(basePath, filenameConfig);
            // A missing config file is recreated with defaults; restoreConfig calls readConfig
            // again, which now finds the file and goes on. If the file could not be written,
            // the defaults are read from memory here.
            if (!System.IO.File.Exists(customConfigPath))
            {
                restoreConfig();
                if (System.IO.File.Exists(customConfigPath))
                    return;
            }

            // If the file cannot be loaded, loadSafeDict only logs, and dataSafe keeps whatever it
            // held before this call.
            loadSafeDict();

            if (dataSafe.ContainsKey("Printer"))
            {
                currentPrinter = dataSafe["Printer"];
            }
            if (dataSafe.ContainsKey("Size"))
            {
                // If no item matches the saved size, the first size is selected.
                int index = 0;
                foreach (var item in comboBox_size.Items)
                {
                    if (item.ToString() == dataSafe["Size"])
                    {
                        break;
                    }
                    index++;
                }
                if (index == comboBox_size.Items.Count)
                    index = 0;
                // size takes the saved string even when no list item matched, so the size label
                // shows the saved value while the combo box shows the first item.
                size = dataSafe["Size"];
                comboBox_size.SelectedIndex = index;
            }
            else
            {
                comboBox_size.SelectedIndex = 0;
            }
            textBlock_sizeEtiketka.Text = size;

            if (dataSafe.ContainsKey("Interval"))
            {
                try
                {

                    // The value is parsed as a float in the current culture and rounded to one
                    // decimal. Anything below 0.6 or above 10 is reset to 0.6 with a warning:
                    // "0.44" rounds to 0.4 and is raised to 0.6, and "12.34" rounds to 12.3 and is
                    // also set to 0.6. The accepted or corrected value is saved again, so the
                    // warning appears only once.
                    double interval = float.Parse(dataSafe["Interval"]);
                    interval = Math.Round(interval, 1);
                    if (interval < 0.6)
                    {
                        System.Windows.Forms.MessageBox.Show("Ошибка при чтении настроек: Интервал таймера меньше минимального, установлен по умолчанию на 0.6 секунд.\n");
                        interval = 0.6;
                    }
                    if (interval > 10)
                    {
                        System.Windows.Forms.MessageBox.Show("Ошибка при чтении настроек: Интервал таймера выше максимального, установлен по умолчанию на 0.6 секунд.\n");
                        interval = 0.6;
                    }
                    numericUpDownDouble_timeoutAuto.Value = interval;
                    saveSettings("Interval", interval.ToString());
                }
                catch
                {
                    // Text that cannot be parsed falls back to 1 second, not the 0.6 used for
                    // out-of-range values.
                    System.Windows.Forms.MessageBox.Show("Ошибка при чтении настроек: Интервал таймера не распознан, принят по умолчанию за 1 секунду.");
                    numericUpDownDouble_timeoutAuto.Value = 1;
                    saveSettings("Interval", 1.ToString());
                }
            }
            if (dataSafe.ContainsKey("leftMarginCode"))
            {
                try
                {

                    // This block and the similar ones below keep the field's current value when
                    // the stored text is not a valid integer.
                    leftMarginCode = int.Parse(dataSafe["leftMarginCode"]);
                }
                catch
                {
                }
            }

            if (dataSafe.ContainsKey("topMarginCode"))
            {
                try
                {

                    topMarginCode = int.Parse(dataSafe["topMarginCode"]);
                }
                catch
                {
                }
            }

            if (dataSafe.ContainsKey("leftMarginBarCode"))
            {
                try
                {

                    leftMarginBarCode = int.Parse(dataSafe["leftMarginBarCode"]);
                }
                catch
                {
                }
            }
            if (dataSafe.ContainsKey("topMarginBarCode"))
            {
                try
                {

                    topMarginBarCode = int.Parse(dataSafe["topMarginBarCode"]);
                }
                catch
                {
                }
            }

            if (dataSafe.ContainsKey("fontSize"))
            {
                try
                {

                    fontSize = int.Parse(dataSafe["fontSize"]);
                }
                catch
                {
                }
            }

            if (dataSafe.ContainsKey("leftRightOtstupBarCode"))
            {
                try
                {

                    leftRightOtstupBarCode = int.Parse(dataSafe["leftRightOtstupBarCode"]);
                }
                catch
                {
                }
            }



            if (dataSafe.ContainsKey("buttonStart"))
            {
                try
                {

                    buttonStart = int.Parse(dataSafe["buttonStart"]);
                }
                catch
                {
                }
            }

            // When WBMinimalValue is missing, it is set to 200 and saved immediately, so later
            // reads always find it.
            if (!dataSafe.ContainsKey("WBMinimalValue"))
            {
                dataSafe["WBMinimalValue"] = "200";
                saveSettings("WBMinimalValue", "200");
            }

            if (dataSafe.ContainsKey("isRemoteOcr"))
            {
                try
                {

                    isRemoteOcr = bool.Parse(dataSafe["isRemoteOcr"]);
                    checkBox_remoteOcr.IsChecked = isRemoteOcr;
                }
                catch
                {
                }
            }
            else
            {
                // When the key is missing, false is stored and the checkbox is left in its current
                // state.
                dataSafe["isRemoteOcr"] = "false";
                saveSettings("isRemoteOcr", "false");
            }

            if (dataSafe.ContainsKey("isCheckPrintWBMinimalValue"))
            {
                try
                {
                    updateIsCheckPrintWBMinimalValue(bool.Parse(dataSafe["isCheckPrintWBMinimalValue"]));
                }
                catch
                {
                }
            }

            if (dataSafe.ContainsKey("WBDesktopCorrection"))
            {
                try
                {
                    WBDesktopCorrection = int.Parse(dataSafe["WBDesktopCorrection"]);
                }
                catch
                {
                }
            }


            // Called only after buttonStart has been parsed, so the radio buttons reflect the
            // saved hotkey rather than the default.
            updateStateButtonStartRadioButton();

            if (dataSafe.ContainsKey("buttonPrintLast"))
            {
                try
                {
                    buttonPrintLast = int.Parse(dataSafe["buttonPrintLast"]);
                }
                catch
                {
                }
            }
            updateStateButtonPrintLastRadioButton();

            if (dataSafe.ContainsKey("isCheckPrintOzonAfterDefice"))
            {
                try
                {
                    isCheckPrintOzonAfterDefice = bool.Parse(dataSafe["isCheckPrintOzonAfterDefice"]);
                }
                catch
                {
                }
            }
            updateIsCheckPrintOzonAfterDefice();
            if (dataSafe.ContainsKey("mode"))
            {
                try
                {
                    // The stored integer is cast to MARKETPLACE_MODE without a range check; only
                    // text that cannot be parsed falls back to the fixed default mode.
                    mode = (MARKETPLACE_MODE)int.Parse(dataSafe["mode"]);
                }
                catch
                {
                    mode = MARKETPLACE_MODE.WILDBERRIES_NPOS;
                }
            }


            numericCorrectGorisontal_auto.Value = leftMarginCode;
            numericCorrectVertical_auto.Value = topMarginCode;
            numericCorrectGorisontal_shtrih.Value = leftMarginBarCode;
            numericCorrectVertical_shtrih.Value = topMarginBarCode;
            numericCorrectMarginLeftRight_shtrih.Value = leftRightOtstupBarCode;

            // fontSize is stored 1-based, so 12 selects index 11; zero or a negative value selects
            // the first item.
            if (fontSize > 0)
            {
                comboBox_fontSizeShtrih.SelectedIndex = fontSize - 1;
            }
            else
                comboBox_fontSizeShtrih.SelectedIndex = 0;
            if (dataSafe.ContainsKey("login"))
            {
                textBox_login.Text = dataSafe["login"];
            }

            if (dataSafe.ContainsKey("checkBox_remember"))
            {
                try
                {
                    checkBox_remember.IsChecked = bool.Parse(dataSafe["checkBox_remember"]);
                    // The saved password is put into the box only when checkBox_remember was saved
                    // as true.
                    if (checkBox_remember.IsChecked.Value == true)
                    {
                        if (dataSafe.ContainsKey("password"))
                        {
                            textBox_password.Password = dataSafe["password"];

                        }
                    }
                }
                catch
                {

                }
            }
            // Index 0 is set first so the type combo has a selection even when the key is missing
            // or unparsable.
            comboBox_typeShtrih.SelectedIndex = 0;
            if (dataSafe.ContainsKey("comboBox_typeShtrih"))
            {
                try
                {
                    comboBox_typeShtrih.SelectedIndex = int.Parse(dataSafe["comboBox_typeShtrih"]);
                }
                catch
                {
                }
            }

            if (dataSafe.ContainsKey("lastUpdate"))
            {
                long timeLastUpdate = long.Parse(dataSafe["lastUpdate"]);
                // IsNextDay and IsCurrentDay are tested separately, not as if/else. When both
                // conditions hold, Log.txt is deleted twice and checkUpdateAndUpdate starts twice.
                if (IsNextDay(timeLastUpdate))
                {
                    Log("Need update one for day check");
                    try
                    {
                        // Deleting Log.txt in the working directory at most once per daily check
                        // keeps the log from growing without limit. Errors such as a locked file
                        // are ignored.
                        System.IO.File.Delete("Log.txt");

                    }
                    catch
                    {

                    }
                    checkUpdateAndUpdate();
                }

                if (!IsCurrentDay(timeLastUpdate))
                {
                    Log("Need update time before this day");
                    try
                    {
                        System.IO.File.Delete("Log.txt");

                    }
                    catch
                    {

                    }
                    checkUpdateAndUpdate();
                }
            }
            else
            {
                try
                {
                    // No lastUpdate key means no update check has ever run, so it is treated as a
                    // fresh install and a check starts at once.
                    System.IO.File.Delete("Log.txt");

                }
                catch
                {

                }

                Log("Need update - new install ");
                checkUpdateAndUpdate();
            }
            // checkForcedUpdate is async void, so readConfig logs completion before the
            // forced-update download has finished.
            checkForcedUpdate();
            Log("Read config Complete");

        }


        /// <summary>
        /// Copies an embedded manifest resource to fileName. The output file is created, or
        /// truncated, before the null check, so a missing resource name leaves an empty file
        /// behind.
        /// </summary>
        public void SaveResource(string resourceName, string fileName)
        {
            using (Stream input = System.Reflection.Assembly.GetExecutingAssembly().
         GetManifestResourceStream(resourceName))
            using (Stream output = System.IO.File.Create(fileName))
            {
                if (input == null)
                {
                    return;
                }
                input.CopyTo(output);
            }
        }




        /// <summary>
        /// Sends a HEAD request and returns true only for status 200. Any exception, including the
        /// WebException that GetResponse throws for error statuses, gives false.
        /// </summary>
        private bool IsFileAvailable(string fileUrl)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(fileUrl);
                request.Method = "HEAD";

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
                // Handle exceptions (e.g., network issues)
            }

            return false;
        }

        /// <summary>
        /// Starts the program directly (no shell execute) and does not wait for it to finish. A
        /// start failure is shown to the user and returned as false, which lets update skip
        /// exiting.
        /// </summary>
        private bool StartDetachedProcess(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = false,
                UseShellExecute = false
            };


            var process = new Process
            {
                StartInfo = startInfo
            };

            try
            {
                process.Start(); //запуск процесса
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Ошибка запуска апдейтера " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the response body, or an empty string on any failure, including non-success
        /// statuses raised by EnsureSuccessStatusCode. Callers treat an empty string as
        /// "unavailable", so a successful empty body looks the same as a failure.
        /// </summary>
        private async Task<string> DownloadFileAsString(string fileUrl)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(fileUrl);
                    response.EnsureSuccessStatusCode();

                    string fileContent = await response.Content.ReadAsStringAsync();
                    return fileContent;
                }

            }
            catch (Exception)
            {
                // Handle exceptions (e.g., network issues)
            }

            return "";
        }


        /// <summary>
        /// Compares a downloaded marker with the one stored under lastForced. A different marker,
        /// or no stored marker at all, triggers update. On a fresh install with no stored marker,
        /// any non-empty marker starts the updater. If the updater fails in that case, the key is
        /// removed again so the next check retries.
        /// </summary>
        async private void checkForcedUpdate()
        {
            Log("Check forced update");
            var lastForcedUpdate = await DownloadFileAsString("https://updates.example/src/forcedupdate");
            if (lastForcedUpdate.Length == 0)
            {
                Log("Check forced update cancelled (0 length)");
                return;
            }

            if (dataSafe.ContainsKey("lastForced"))
            {
                var currentLastForced = dataSafe["lastForced"];
                // The new marker is saved before update() exits the process, so the same forced
                // update runs only once; if the updater does not start, the old marker is restored.
                if (lastForcedUpdate != currentLastForced)
                {
                    dataSafe["lastForced"] = lastForcedUpdate;
                    saveSafeDict();
                    update();
                    // сюда доходим, только если апдейтер не запустился: обновление повторится
                    dataSafe["lastForced"] = currentLastForced;
                    saveSafeDict();
                }
            }
            else
            {
                dataSafe["lastForced"] = lastForcedUpdate;
                saveSafeDict();
                update();
                dataSafe.Remove("lastForced");
                saveSafeDict();
            }
            Log("Check forced update complete");
        }

        async private void checkUpdateAndUpdate()
        {
            Log("Check update and update. ");
            if (dataSafe.ContainsKey("lastUpdate"))
            {
                Log("Check update and update. Last update " + dataSafe["lastUpdate"]);
            }
            // lastUpdate is written before the download starts, so a failed or unreachable site
            // still counts as today's check and is not retried until the next day.
            dataSafe["lastUpdate"] = getUtc().ToString();
            saveSafeDict();

            var siteVersion = await DownloadFileAsString(siteNameForDownloadVersion);
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            Log($"checkUpdateAndUpdate Current version: {currentVersion.Major}.{currentVersion.Minor} Site version: {siteVersion}");

            if (siteVersion.Length == 0)
            {
                Log("Check update and update. Failed. Site unavailable");
                return;
            }

            try
            {
                // The version file must be exactly "major.minor". "3.7" against a running 3.5
                // updates, and "4.0" against 3.9 updates because the major number wins. "3.7.1"
                // has three parts and is rejected, and "3.x" throws a FormatException that is
                // caught below. Build and revision of the assembly version are ignored.
                var versionNumbers = siteVersion.Split('.').Select(int.Parse).ToArray();
                if (versionNumbers.Length != 2)
                {
                    Log($"Check update and update incorrect version file {siteVersion}");
                    return;
                }
                // When update starts the updater, the process exits inside that call. When it
                // returns, the method falls through to the "update not need" log line even though
                // an update was wanted.
                if (versionNumbers[0] > currentVersion.Major)
                {
                    update();
                }
                if (versionNumbers[0] == currentVersion.Major)
                {
                    if (versionNumbers[1] > currentVersion.Minor)
                    {
                        update();
                    }
                    else
                    {
                        Log("version ==");
                    }
                }
            }
            catch(Exception ex)
            {
                Log("Check update exception - " + ex.Message);
            }
            Log($"Check update - update not need");
        }

        /// <summary>
        /// Runs the same major/minor comparison as checkUpdateAndUpdate with no prompt, recording
        /// lastUpdate first. The minor test is merged into a single condition, so equal versions
        /// log nothing before the final line.
        /// </summary>
        async private void checkUpdateAndUpdateQuestion()
        {
            Log("checkUpdateAndUpdateQuestion update and update");

            dataSafe["lastUpdate"] = getUtc().ToString();
            saveSafeDict();

            var siteVersion = await DownloadFileAsString(siteNameForDownloadVersion);
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            if (siteVersion.Length == 0)
            {
                Log("Site unavailable");
                return;
            }

            try {
                var versionNumbers = siteVersion.Split('.').Select(int.Parse).ToArray();


                if (versionNumbers.Length != 2)
                {
                    Log($"checkUpdateAndUpdateQuestion update and update incorrect version file {siteVersion}");
                    return;
                }
                if (versionNumbers[0] > currentVersion.Major)
                {
                    update();
                }
                if (versionNumbers[0] == currentVersion.Major && versionNumbers[1] > currentVersion.Minor)
                {
                    update();
                }
            }
            catch(Exception ex)
            {
                Log("checkUpdateAndUpdateQuestion update exception - " + ex.Message);
            }
            Log("checkUpdateAndUpdateQuestion update - update not need");
          
        }


        /// <summary>
        /// Extracts the embedded updater to a new temp .exe, starts it with the install folder and
        /// exits. The loop repeats until the .exe name is unused, so an existing file in the temp
        /// folder is never overwritten.
        /// </summary>
        private void update()
        {
            Log("Update");
            // Every .tmp file that GetTempFileName creates is deleted right away; only its name is
            // used.
            string tempFilePath;

            do
            {
                tempFilePath = System.IO.Path.GetTempFileName();
                System.IO.File.Delete(tempFilePath);
                tempFilePath = System.IO.Path.ChangeExtension(tempFilePath, ".exe");
            }
            while (System.IO.File.Exists(tempFilePath));

            // File.Create followed by Close makes an empty file, which WriteAllBytes then
            // overwrites with the updater bytes.
            System.IO.File.Create(tempFilePath).Close();
            System.IO.File.WriteAllBytes(tempFilePath, Properties.Resources.Updater);

            // The updater gets the program's install folder quoted as its only argument, so paths
            // with spaces survive.
            if (!StartDetachedProcess(tempFilePath, "\"" + System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\""))
                return;
            Log("Update begin (run Updater)");
            // The process exits right after launching the updater so the updater can replace this
            // program's files; nothing after update() in a caller runs. If the updater did not
            // start, the program keeps working without the update.
            Environment.Exit(0);
        }

        /// <summary>
        /// The path is rebuilt on every call, so loading does not depend on readConfig having set
        /// customConfigPath first. On failure dataSafe is not replaced, and "Complete" is logged on
        /// both paths.
        /// </summary>
        private void loadSafeDict()
        {
            Log("Load safe dict");
            try
            {
                string basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyCell");
                Directory.CreateDirectory(basePath);
                customConfigPath = System.IO.Path.Combine(basePath, filenameConfig);


                dataSafe = DecryptDictionaryFromFile(customConfigPath);
                Log("Load safe dict Complete");
            }
            catch (Exception ex)
            {
                Log("Load safe dict Exception: " + ex.Message);
            }
            Log("Load safe dict Complete");

        }

        /// <summary>
        /// Writes the whole dataSafe to the file. Errors are only logged, so callers that need
        /// certainty have to check the file afterwards, as restoreConfig does.
        /// </summary>
        private void saveSafeDict()
        {
            Log("Save safe dict");
            try
            {
                string basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyCell");
                Directory.CreateDirectory(basePath);
                customConfigPath = System.IO.Path.Combine(basePath, filenameConfig);

                EncryptAndSaveDictionary(dataSafe, customConfigPath);
            }
            catch (Exception ex)
            {
                Log("Save safe dict Exception: " + ex.Message);
            }
            Log("Save safe dict Complete");

        }

        /// <summary>
        /// Splits size on " x " with the spaces included, so "58 x 40" gives a width of 58 and a
        /// height of 40. A string without that separator falls back to 30x30. Parts that are not
        /// numbers make int.Parse throw to the caller.
        /// </summary>
        private void prepareSize()
        {
            string[] parts = size.Split(new string[] { " x " }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                widthTicket = 30;
                heightTicket = 30;
                return;
            }
            widthTicket = int.Parse(parts[0]);
            heightTicket = int.Parse(parts[1]);
        }

        /// <summary>
        /// Toggles flagRun and swaps the working and stopped indicators, the start/stop buttons and
        /// a notification to match. The new state is saved under Enabled. Nothing happens without a
        /// pvz_id and a username, or while permanentBlock is set. The sound plays in both
        /// directions.
        /// </summary>
        private void OnOff()
        {
            if (pvz_id.Length == 0 || username.Length == 0)
            {
                Log("OnOff pvz_id  or username empty cancelled");
                return;
            }
            if (permanentBlock)
            {
                Log("OnOff permanent block cancelled");
                return;
            }

            if (flagRun)
            {
                Log("OnOff stop");
                saveSettings("Enabled", "false");
                flagRun = false;
                textBox_statusWork.Visibility = Visibility.Collapsed;
                textBox_statusDescript.Visibility = Visibility.Collapsed;
                textBox_statusNotWork.Visibility = Visibility.Visible;
                image_Work.Source = (DrawingImage)this.Resources["notWork"];
                button_Start.Visibility = Visibility.Visible;
                button_Stop.Visibility = Visibility.Collapsed;
                ShowNotification("Уведомление \"Моя ячейка\"", "Автоматическое распознавание остановлено.", NotificationType.Information);
            }
            else
            {
                Log("OnOff start");
                saveSettings("Enabled", "true");
                flagRun = true;
                textBox_statusWork.Visibility = Visibility.Visible;
                textBox_statusDescript.Visibility = Visibility.Visible;
                textBox_statusNotWork.Visibility = Visibility.Collapsed;
                image_Work.Source = (DrawingImage)this.Resources["work"];
                button_Start.Visibility = Visibility.Collapsed;
                button_Stop.Visibility = Visibility.Visible;
                ShowNotification("Уведомление \"Моя ячейка\"", "Автоматическое распознавание запущено.", NotificationType.Information);

            }

            SystemSounds.Asterisk.Play();
        }


        /// <summary>
        /// Reloads dataSafe from the file before setting the key. Any in-memory change that was not
        /// saved yet is replaced by the file's contents, so only this key is added on top of what
        /// is on disk. Only the log line masks a password; the stored value is the real one.
        /// </summary>
        public void saveSettings(string key, string value)
        {
            string logValue = key == "password" ? "***" : value;
            Log("Save settings " + key + " " + logValue);
            loadSafeDict();
            dataSafe[key] = value;
            saveSafeDict();
            Log("Save settings Complete " + key + " " + logValue);

        }

        private void comboBox_printer_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox senderComboBox = sender as ComboBox;
            object item = senderComboBox.SelectedItem;
            // ToString of the selected item is the printer name, because getPrinterList fills the
            // combo box with those name strings.
            this.currentPrinter = item.ToString();
            textBlock_printer.Text = currentPrinter;
            Log($"Changed printer to {currentPrinter}");
            saveSettings("Printer", currentPrinter);
        }

        /// <summary>
        /// Reprints textTicketLast only when both it and pvz_id are non-empty; with nothing
        /// recognised yet, or no pickup point set, the hotkey does nothing.
        /// </summary>
        private void printLast()
        {
           
            if (textTicketLast.Length > 0 && pvz_id.Length > 0)
            {
                Log("Print last " + textTicketLast);
                print(textTicketLast, true, false, true);
            }
        }
        /// <summary>
        /// Fills the combo box with the installed printers and selects the one whose name equals
        /// currentPrinter. If none matches, index 0 is selected while the label still shows the
        /// saved name. The copy into an array is used only for the log line.
        /// </summary>
        private void getPrinterList()
        {
            PrinterSettings.StringCollection installedPrinters = PrinterSettings.InstalledPrinters;
            comboBox_printer.Items.Clear();
            int i = 0;
            int currentIndex = 0;
            foreach (string s in installedPrinters)
            {
                if (s == currentPrinter)
                {
                    currentIndex = i;
                }
                comboBox_printer.Items.Add(s);
                i++;

            }
            comboBox_printer.SelectedIndex = currentIndex;
            textBlock_printer.Text = currentPrinter;

            string[] printerArray = new string[installedPrinters.Count];
            installedPrinters.CopyTo(printerArray, 0);
            Log($"getPrinterList {string.Join(", ", printerArray)} current index {currentIndex}, current name {currentPrinter}");
        }
    }
}
