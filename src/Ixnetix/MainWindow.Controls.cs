/*
 * Sets up the main window's controls and sends bitmaps to a remote recognition service.
 * InitializeComponent builds the whole visual tree in code and subscribes every event handler. The
 * checkbox handlers keep isCheckPrintWBMinimalValue and isRemoteOcr in step with stored settings
 * through saveSettings. Each ocr…Remote method encodes a bitmap as PNG, wraps it in a
 * multipart/form-data body and POSTs it with WebClient. It returns the UTF-8 reply, or an empty
 * string after logging a WebException. Range and RangeStruct hold integer spans that can be grown
 * point by point.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;



namespace Ixnetix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pairs a RESULT_NET outcome with a free-form info string; the constructor only stores
        /// both.
        /// </summary>
        private class ResultFunction
        {
            public MainWindow.RESULT_NET result;
            public string info;

            public ResultFunction(MainWindow.RESULT_NET result, string info)
            {
                this.result = result;
                this.info = info;

            }
        }

        /// <summary>
        /// Keeps this box to whole numbers. It lets through numpad and top-row digits (without Shift), Delete,
        /// Backspace, the arrow keys and Ctrl+C. Every other key is swallowed, Tab and Enter
        /// included.
        /// </summary>
        private void textBox_WBMinimalValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are compared as integers because each allowed group forms a consecutive run in
            // the Key enum (NumPad0..NumPad9, D0..D9, Left..Down), so one range check covers a
            // whole group.
            int num = (int)e.Key;

            // Проверяем, нажата ли клавиша Ctrl
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                // Если нажата Ctrl + V и в буфере обмена есть число
                if (e.Key == Key.V && Clipboard.ContainsText())
                {
                    // Ctrl+V is handled here instead of by the TextBox. Clipboard text that
                    // int.TryParse accepts replaces the whole box content in canonical form, so
                    // "0042" becomes "42", " 7 " becomes "7" and "-5" stays "-5". Anything else is
                    // dropped, because e.Handled is set either way.
                    string text = Clipboard.GetText();
                    int pasteValue;

                    // Проверяем, является ли вставленное значение числом
                    if (int.TryParse(text, out pasteValue))
                    {
                        // Вставляем число в TextBox
                        (sender as TextBox).Text = pasteValue.ToString();
                    }

                    // Отменяем стандартное поведение вставки, чтобы контролировать формат
                    e.Handled = true;
                }
            }

            // Дальнейшая обработка ввода
            if (num < (int)Key.NumPad0 || num > (int)Key.NumPad9) // Цифры на цифровой клавиатуре
            {
                // The Shift test applies only to top-row digits, so Shift+1 is blocked while
                // numpad digits pass whatever modifiers are held.
                if (num < (int)Key.D0 || num > (int)Key.D9 || e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)) // Цифры клавиатуры (основные), без Shift
                {
                    if (num != (int)Key.Delete && num != (int)Key.Back) // Delete и Backspace
                    {
                        // Left, Up, Right and Down are adjacent in the Key enum, so this range
                        // admits exactly those four arrows; Home, End and Tab fall through to the
                        // block.
                        if (num < (int)Key.Left || num > (int)Key.Down) // Клавиши со стрелками
                        {
                            // Разрешаем Ctrl + C
                            if (!(e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)) || e.Key != Key.C)
                            {
                                // Reached for every other key, including Ctrl+A, Ctrl+X and Ctrl+V
                                // when the clipboard holds no text.
                                e.Handled = true; // Блокируем все остальные клавиши
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so one instance of each lock and of the hook state is shared by every
        /// MainWindow.
        /// </summary>
        private static Mutex mutex = new Mutex();
        private static Mutex mutexLog = new Mutex();
        /// <summary>
        /// Keeping the hook delegate in a static field keeps it reachable for as long as the type
        /// is loaded, apart from any single call that hands it out.
        /// </summary>
        private static LowLevelKeyboardProc _proc = new LowLevelKeyboardProc(HookCallback);
        private static IntPtr _hookID = IntPtr.Zero;

        private void textBox_WBMinimalValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        private void checkbox_WBMinimalValue_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked run the same assignment. Inside those events IsChecked is true
            // or false, so .Value is the new state, and it is stored as "True" or "False".
            isCheckPrintWBMinimalValue = (sender as CheckBox).IsChecked.Value;
            saveSettings("isCheckPrintWBMinimalValue", isCheckPrintWBMinimalValue.ToString());
        }

        private void checkbox_WBMinimalValue_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirror of the Checked handler, so both transitions persist the current state under
            // the same key.
            isCheckPrintWBMinimalValue = (sender as CheckBox).IsChecked.Value;
            saveSettings("isCheckPrintWBMinimalValue", isCheckPrintWBMinimalValue.ToString());
        }

        private void button_settingsPrint_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle: a click while the settings window is open closes it and clears
            // the reference, and the next click creates a new one that gets this MainWindow.
            if (windowSettings != null)
            {
                windowSettings.Close();
                windowSettings = null;
                return;
            }
            windowSettings = new WindowSettings(this);
            windowSettings.Show();
        }

        
        private void checkBox_remoteOcr_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern as the minimal-value checkbox, stored under the "isRemoteOcr" key.
            isRemoteOcr = (sender as CheckBox).IsChecked.Value;
            saveSettings("isRemoteOcr", isRemoteOcr.ToString());
        }

        private void checkBox_remoteOcr_Unchecked(object sender, RoutedEventArgs e)
        {
            isRemoteOcr = (sender as CheckBox).IsChecked.Value;
            saveSettings("isRemoteOcr", isRemoteOcr.ToString());
        }

        /// <summary>
        /// Returns the server's reply as UTF-8 text. A WebException, which WebClient also raises
        /// for HTTP error statuses, is logged with its inner message and becomes an empty string.
        /// Other exceptions, such as a failure in bitmap.Save, reach the caller.
        /// </summary>
        public string ocrFromBitmapOzonRemote(ref System.Drawing.Bitmap bitmap, string color)
        {
            string serverUrl = "http://203.0.113.10:8080/api/ocr/ozon";
            try
            {
                // This boundary must match the one in the Content-Type header below and in the
                // delimiters CreateMultipartFormData writes, or the server cannot split the body
                // into parts.
                string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";

                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");

                    using (var stream = new System.IO.MemoryStream())
                    {
                        // Сохраняем изображение в формат PNG (можно использовать другие форматы)
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                        // Формируем запрос
                        byte[] requestData = CreateMultipartFormData(stream.ToArray(), boundary);

                        // Отправляем запрос
                        byte[] response = client.UploadData(serverUrl, "POST", requestData);

                        // Обработка ответа
                        string result = System.Text.Encoding.UTF8.GetString(response);
                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                // Both log lines carry this method's tag, so its failures can be told apart from
                // those of the other endpoints.
                Log($"ocrFromBitmapOzon excepton AdditionalData {ex.Message}");
                if (ex.InnerException != null)
                {
                    Log($"ocrFromBitmapOzon incomplete inner exception: {ex.InnerException.Message}");
                }
                return "";
            }
        }

        // Функция для создания multipart-файл данных
        private static byte[] CreateMultipartFormData(byte[] fileData, string boundary)
        {
            // Builds a body with a single part named "file" (filename image.png, type image/png).
            // For boundary "B" the bytes are "\r\n--B\r\n", the two header lines and a blank line,
            // the raw PNG bytes, then "\r\n--B--\r\n". The CRLF before the closing delimiter
            // belongs to the delimiter, so the file's last bytes stay outside it, and the trailing
            // "--" marks the end of the body.
            using (var ms = new System.IO.MemoryStream())
            {
                // Добавляем разделитель
                byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
                byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

                ms.Write(boundaryBytes, 0, boundaryBytes.Length);

                // Добавляем заголовок формы
                string fileHeader = "Content-Disposition: form-data; name=\"file\"; filename=\"image.png\"\r\n"
                                     + "Content-Type: image/png\r\n\r\n";
                byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
                ms.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                // Записываем байты файла
                ms.Write(fileData, 0, fileData.Length);

                // Добавляем завершающий разделитель
                ms.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same request shape and failure handling as the method above, against a different
        /// endpoint path.
        /// </summary>
        public string ocrFromBitmapYMRemote(ref System.Drawing.Bitmap bitmap, string color, bool test = false)
        {
            string serverUrl = "http://203.0.113.10:8080/api/ocr/yandex_market";

            try
            {
                string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";

                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");

                    using (var stream = new System.IO.MemoryStream())
                    {
                        // Сохраняем изображение в формат PNG (можно использовать другие форматы)
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                        // Формируем запрос
                        byte[] requestData = CreateMultipartFormData(stream.ToArray(), boundary);

                        // Отправляем запрос
                        byte[] response = client.UploadData(serverUrl, "POST", requestData);

                        // Обработка ответа
                        string result = System.Text.Encoding.UTF8.GetString(response);

                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                Log($"ocrFromBitmapYM excepton AdditionalData {ex.Message}");
                if (ex.InnerException != null)
                {
                    Log($"ocrFromBitmapYM incomplete inner exception: {ex.InnerException.Message}");
                }
                return "";
            }
        }


        /// <summary>
        /// Same request shape and failure handling again, for another endpoint path.
        /// </summary>
        public string ocrFromBitmapWildberriesRemote(ref System.Drawing.Bitmap bitmap, string color = "#F9E7F5")
        {
            string serverUrl = "http://203.0.113.10:8080/api/ocr/wildberries";

            try
            {
                string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";

                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");

                    using (var stream = new System.IO.MemoryStream())
                    {
                        // Сохраняем изображение в формат PNG (можно использовать другие форматы)
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                        // Формируем запрос
                        byte[] requestData = CreateMultipartFormData(stream.ToArray(), boundary);

                        // Отправляем запрос
                        byte[] response = client.UploadData(serverUrl, "POST", requestData);

                        // Обработка ответа
                        string result = System.Text.Encoding.UTF8.GetString(response);

                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                Log($"ocrFromBitmapWildberries excepton AdditionalData {ex.Message}");
                if (ex.InnerException != null)
                {
                    Log($"ocrFromBitmapWildberries incomplete inner exception: {ex.InnerException.Message}");
                }
                return "";
            }
        }
        /// <summary>
        /// Encoding.GetBytes emits no byte-order mark, so consecutive calls join into one plain
        /// UTF-8 stream with nothing in between.
        /// </summary>
        private void WriteToStream(System.IO.Stream stream, string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Builds its body by hand with two parts: a text field "correction" holding
        /// WBDesktopCorrection.ToString(), then the PNG file part. The body opens with "--boundary"
        /// without a leading CRLF, which is allowed at the start of a multipart body. Each part's
        /// content ends with CRLF before the next delimiter, and the last delimiter ends in "--".
        /// </summary>
        public string ocrFromBitmapWildberriesDesktopRemote(ref System.Drawing.Bitmap bitmap, string color = "#EFF1F4")
        {
            string serverUrl = "http://203.0.113.10:8080/api/ocr/wildberries_desktop";

            try
            {
                using (var client = new System.Net.WebClient())
                {
                    using (var stream = new System.IO.MemoryStream())
                    {
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        byte[] imageBytes = stream.ToArray();

                        string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";
                        client.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");

                        using (var ms = new System.IO.MemoryStream())
                        {
                            // Добавляем текстовое поле
                            WriteToStream(ms, $"--{boundary}\r\n");
                            WriteToStream(ms, "Content-Disposition: form-data; name=\"correction\"\r\n\r\n");
                            // The server receives the correction in whatever text form ToString
                            // produces.
                            WriteToStream(ms, WBDesktopCorrection.ToString() + "\r\n");

                            // Добавляем файл изображения
                            WriteToStream(ms, $"--{boundary}\r\n");
                            WriteToStream(ms, "Content-Disposition: form-data; name=\"file\"; filename=\"image.png\"\r\n");
                            WriteToStream(ms, "Content-Type: image/png\r\n\r\n");
                            ms.Write(imageBytes, 0, imageBytes.Length);
                            // This CRLF separates the image bytes from the closing delimiter;
                            // without it the last PNG bytes would run into the boundary line.
                            WriteToStream(ms, "\r\n");
                            WriteToStream(ms, $"--{boundary}--\r\n");

                            byte[] requestData = ms.ToArray();

                            // Отправляем запрос
                            byte[] response = client.UploadData(serverUrl, "POST", requestData);
                            return System.Text.Encoding.UTF8.GetString(response);
                        }
                    }
                }
            }
                    
            catch (WebException ex)
            {
                Log($"ocrFromBitmapWildberriesDesktop excepton AdditionalData {ex.Message}");
                if (ex.InnerException != null)
                {
                    Log($"ocrFromBitmapWildberriesDesktop incomplete inner exception: {ex.InnerException.Message}");
                }
                return "";
            }
        }

        /// <summary>
        /// Forwards the bitmap's current value to ocrFromBitmapRemote with this endpoint and log
        /// tag.
        /// </summary>
        public string ocrFromBitmapWildberriesNPOSPlusRemote(ref System.Drawing.Bitmap bitmap, string color = "#8f46db", bool test = false)
        {
            return ocrFromBitmapRemote("http://203.0.113.10:8080/api/ocr/wildberries_npos_plus", "ocrFromBitmapWildberriesNPOSPlus", bitmap);
        }

        /// <summary>
        /// Same forwarding as the wrapper above, with its own endpoint and log tag.
        /// </summary>
        public string ocrFromBitmapYMPartnerRemote(ref System.Drawing.Bitmap bitmap, string color = "#209a6c", bool test = false)
        {
            return ocrFromBitmapRemote("http://203.0.113.10:8080/api/ocr/yandex_market_partner", "ocrFromBitmapYMPartner", bitmap);
        }

        // Снимок одной частью PNG (CreateMultipartFormData), ответ - текст UTF-8; при WebException - запись в журнал и "".
        private string ocrFromBitmapRemote(string serverUrl, string logName, System.Drawing.Bitmap bitmap)
        {
            try
            {
                string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";

                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");

                    using (var stream = new System.IO.MemoryStream())
                    {
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        byte[] requestData = CreateMultipartFormData(stream.ToArray(), boundary);
                        byte[] response = client.UploadData(serverUrl, "POST", requestData);
                        return System.Text.Encoding.UTF8.GetString(response);
                    }
                }
            }
            catch (WebException ex)
            {
                // logName starts both log lines, so each wrapper's failures can be told apart in
                // the log.
                Log($"{logName} excepton AdditionalData {ex.Message}");
                if (ex.InnerException != null)
                {
                    Log($"{logName} incomplete inner exception: {ex.InnerException.Message}");
                }
                return "";
            }
        }

        /// <summary>
        /// Same flow as ocrFromBitmapRemote, written out inline for this endpoint.
        /// </summary>
        public string ocrFromBitmapWildberriesNPOSRemote(ref System.Drawing.Bitmap bitmap, string color)
        {
            string serverUrl = "http://203.0.113.10:8080/api/ocr/wildberries_npos"; 

            try
            {
                string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";

                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");

                    using (var stream = new System.IO.MemoryStream())
                    {
                        // Сохраняем изображение в формат PNG (можно использовать другие форматы)
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                        // Формируем запрос
                        byte[] requestData = CreateMultipartFormData(stream.ToArray(), boundary);

                        // Отправляем запрос
                        byte[] response = client.UploadData(serverUrl, "POST", requestData);

                        // Обработка ответа
                        string result = System.Text.Encoding.UTF8.GetString(response);

                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                Log($"ocrFromBitmapWildberriesNPOS excepton AdditionalData {ex.Message}");
                if (ex.InnerException != null)
                {
                    Log($"ocrFromBitmapWildberriesNPOS incomplete inner exception: {ex.InnerException.Message}");
                }
                return "";
            }
        }

        /// <summary>
        /// Value is always 100: both fields are private, fixed at 2 and 50, and nothing in the
        /// class changes them.
        /// </summary>
        private class LabelPrinterContainer
        {
            private int multiplier = 2;
            private int beginValue = 50;
            public int Value
            {
                get
                {
                    return multiplier * beginValue;
                }
            }
        }

        /// <summary>
        /// An integer span that can be grown toward nearby points. length() is the plain
        /// difference, so 3..7 gives 4, while IsNearRangeXAndSet counts both ends as inside.
        /// </summary>
        private class Range
        {
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }

            public Range(int startIndex, int endIndex)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;
            }

            public int length()
            {
                return EndIndex - StartIndex;
            }

            /// <summary>
            /// True only for the two positions just outside the span: for 3..7 that is 2 or 8;
            /// positions inside return false.
            /// </summary>
            public bool IsNearRangeX(int x)
            {
                if (x == StartIndex - 1 || x == EndIndex + 1)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Grows the span to take in x when x lies at most distance beyond an end, and reports
            /// whether x is now covered. With 10..20 and distance 6, x=5 moves StartIndex to 5,
            /// x=26 moves EndIndex to 26, x=15 returns true unchanged, and x=27 returns false. The
            /// three tests exclude one another, so each call moves at most one end.
            /// </summary>
            public bool IsNearRangeXAndSet(int x, int distance = 6)
            {
                if (x < StartIndex && StartIndex - x <= distance)
                {
                    StartIndex = x;
                    return true;
                }
                if (x > EndIndex && x - EndIndex <= distance)
                {
                    EndIndex = x;
                    return true;
                }
                if (x >= StartIndex && x <= EndIndex)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Widens by one on each side, so 3..5 becomes 2..6. A side at or below zero is left
            /// alone, so 0..5 becomes 0..6 and 0..0 stays 0..0.
            /// </summary>
            public void expand(int length)
            {
                if (StartIndex > 0)
                {
                    StartIndex -= 1;
                }
                if (EndIndex > 0)
                {
                    EndIndex += 1;
                }
            }

            /// <summary>
            /// Formats as start:end:length, for example 3:7:4.
            /// </summary>
            public override string ToString()
            {
                return StartIndex.ToString() + ":" + EndIndex.ToString() + ":" + length().ToString();
            }
        }

        /// <summary>
        /// Pairs a horizontal and a vertical Range. The fields hold the Range objects themselves,
        /// so growing either through IsNearRangeXAndSet shows up here. ToString gives, for example,
        /// "x: 3:7:4 y: 10:20:10".
        /// </summary>
        private class RangeStruct
        {
            public MainWindow.Range x;
            public MainWindow.Range y;

            public RangeStruct(MainWindow.Range x, MainWindow.Range y)
            {
                this.x = x;
                this.y = y;
            }

            public override string ToString()
            {
                return "x: " + x.ToString() + " y: " + y.ToString();
            }
        }

        private enum ENUM_COMMAND
        {
            OnOff,
            PrintLast
        }

        /// <summary>
        /// Matches the Win32 low-level keyboard hook callback signature (hook code, message
        /// identifier, pointer to the key data); _proc holds an instance bound to HookCallback.
        /// </summary>
        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        private enum RESULT_NET
        {
            OK,
            ERROR,
            NETWORK_ERROR,
            EXCEPTION
        }

        /// <summary>
        /// Named control references, all assigned by InitializeComponent; code that touches them
        /// must run after it.
        /// </summary>
        internal Button button_settings;
        internal Button button_close;
        internal TextBlock textBox_title;
        internal Grid grid_loginPage;
        internal Hyperlink label_forgetPassword;
        internal TextBox textBox_login;
        internal PasswordBox textBox_password;
        internal CheckBox checkBox_remember;
        internal Button button_login;
        internal Grid grid_pvzChangePage;
        internal Grid grid_fadeMessage_;
        internal TextBlock textBox_error_;
        internal ListView listView_pvz;
        internal Button button_pvzChangeOk;
        internal Button button_pvzChangeCancel;
        internal Grid grid_workPage;
        internal TextBlock textBlock_printedEtiketka;
        internal TextBlock textBlock_etiketka;
        internal TextBlock textBlock_printer;
        internal TextBlock textBlock_sizeEtiketka;
        internal Border border_Work;
        internal Grid grid_TabWidget;
        internal Button button_tabAuto;
        internal Button button_tabShtrih;
        internal Button button_tabNumeric;
        internal Grid grid_tabAuto;
        internal NumericUpDown numericCorrectGorisontal_auto;
        internal NumericUpDown numericCorrectVertical_auto;
        internal Button button_sendAnaliticData;
        internal Border border_previewPrintAuto;
        internal System.Windows.Controls.Image image_previewPrintAuto;
        internal System.Windows.Controls.Image image_Work;
        internal TextBlock textBox_statusNotWork;
        internal TextBlock textBox_statusWork;
        internal TextBlock textBox_statusDescript;
        internal TextBlock textBox_settingsPrint_porog;
        internal TextBlock textBox_settingsPrint_defis;
        internal Button button_settingsPrint;
        internal Border border_button_settingsPrint;
        internal TextBlock textBlock_border_button_settingsPrint;
        internal Button button_Start;
        internal System.Windows.Controls.Image image_startStopAuto;
        internal TextBlock button_startAutoFind;
        internal Button button_Stop;
        internal Button button_printLast;
        internal TextBlock textBlock_printLast;
        internal Grid grid_tabPrinterShtrih;
        internal NumericUpDown numericCorrectGorisontal_shtrih;
        internal NumericUpDown numericCorrectVertical_shtrih;
        internal NumericUpDown numericCorrectMarginLeftRight_shtrih;
        internal ToggleButton toggleSwitch_Vozvrat;
        internal ComboBox comboBox_typeShtrih;
        internal Border border_previewShtrih;
        internal System.Windows.Controls.Image image_previewPrintShtrih;
        internal TextBox textBox_shtrihData;
        internal ComboBox comboBox_fontSizeShtrih;
        internal Button button_generateShtrih;
        internal Button button_printShtrih;
        internal Grid grid_tabNumeric;
        internal TextBox textBox_numberData;
        internal CheckBox checkBox_needUnderlineNumeration;
        internal Button button_printOneNumeric;
        internal TextBox textBox_numberBegin;
        internal TextBox textBox_numberEnd;
        internal Button button_printManyNumeric;
        internal Grid grid_settingsPage;
        internal ComboBox comboBox_printer;
        internal ComboBox comboBox_size;
        internal Button button_settingsClose;
        internal StackPanel stackPanel_switchStart;
        internal RadioButton radioButton_F4;
        internal RadioButton radioButton_F5;
        internal DoubleNumericUpDown numericUpDownDouble_timeoutAuto;
        internal ListView listView_marketplace;
        internal Button button_testAutoFind;
        internal Button button_calibrationWBDesktop;
        internal StackPanel stackPanel_switchRepeatPrint;
        internal RadioButton radioButton_F6;
        internal RadioButton radioButton_F9;
        internal Button button_yandexTestLink;
        internal Button button_update;
        internal CheckBox checkBox_remoteOcr;
        internal Grid grid_messageSend;
        internal Grid grid_fadeMessageSend;
        internal System.Windows.Controls.Image image_sendStatus;
        internal TextBlock textBlock_sendStatus;
        internal TextBlock textBlock_sendStatusDescription;
        internal Button button_MessageSendClose;
        internal Grid grid_messageError;
        internal Grid grid_fadeMessage;
        internal TextBlock textBox_error;
        internal TextBlock textBox_errorDescript;
        internal Hyperlink label_linkCabinet;
        internal Button button_MessageBoxClose;
        internal OverlayTutorial.OverlayControl overlayControl;

        /// <summary>
        /// Builds the window in code: a root Grid with an auto-height header row over a star row.
        /// The login, grid_pvzChangePage, work and settings pages share row 1, and only the login
        /// page starts visible, so pages are switched by toggling Visibility. The two message
        /// overlays and overlayControl span both rows and are added last, so when visible they draw
        /// over everything. overlayControl ignores hit testing, so clicks pass through it. Both
        /// number-range boxes reuse textBox_WBMinimalValue_PreviewKeyDown as their key filter.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += new RoutedEventHandler(Window_Loaded);
            Closing += new CancelEventHandler(Window_Closing);

            Grid root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Заголовок окна
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            button_settings = new Button { Content = "Настройки", Visibility = Visibility.Collapsed };
            button_settings.Click += new RoutedEventHandler(button_settings_Click);
            header.Children.Add(button_settings);
            button_close = new Button { Content = "✕", ToolTip = "Закрыть программу" };
            button_close.Click += new RoutedEventHandler(button_close_Click);
            header.Children.Add(button_close);
            textBox_title = new TextBlock { Text = "Моя ячейка" };
            header.Children.Add(textBox_title);
            Grid.SetRow(header, 0);
            root.Children.Add(header);

            // Страница входа
            grid_loginPage = new Grid();
            StackPanel loginPanel = new StackPanel();
            label_forgetPassword = new Hyperlink(new Run("Обучение"));
            label_forgetPassword.Click += new RoutedEventHandler(label_forgetPassword_Click);
            loginPanel.Children.Add(new TextBlock(label_forgetPassword));
            loginPanel.Children.Add(new TextBlock { Text = "Логин" });
            textBox_login = new TextBox { ToolTip = "Логин сотрудника" };
            loginPanel.Children.Add(textBox_login);
            loginPanel.Children.Add(new TextBlock { Text = "Пароль" });
            textBox_password = new PasswordBox { ToolTip = "Пароль сотрудника" };
            textBox_password.PreviewKeyDown += new KeyEventHandler(textBox_password_PreviewKeyDown);
            loginPanel.Children.Add(textBox_password);
            checkBox_remember = new CheckBox { Content = "Запомнить меня" };
            loginPanel.Children.Add(checkBox_remember);
            button_login = new Button { Content = "Войти" };
            button_login.Click += new RoutedEventHandler(button_login_Click);
            loginPanel.Children.Add(button_login);
            grid_loginPage.Children.Add(loginPanel);
            Grid.SetRow(grid_loginPage, 1);
            root.Children.Add(grid_loginPage);

            // Страница выбора ПВЗ
            grid_pvzChangePage = new Grid { Visibility = Visibility.Collapsed, Background = System.Windows.Media.Brushes.White };
            StackPanel pvzPanel = new StackPanel();
            grid_fadeMessage_ = new Grid();
            textBox_error_ = new TextBlock { Text = "Выберите ПВЗ" };
            grid_fadeMessage_.Children.Add(textBox_error_);
            pvzPanel.Children.Add(grid_fadeMessage_);
            listView_pvz = new ListView();
            listView_pvz.MouseDoubleClick += new MouseButtonEventHandler(listView_pvz_MouseDoubleClick);
            pvzPanel.Children.Add(listView_pvz);
            button_pvzChangeOk = new Button { Content = "Выбрать" };
            button_pvzChangeOk.Click += new RoutedEventHandler(button_pvzChangeOk_Click);
            pvzPanel.Children.Add(button_pvzChangeOk);
            button_pvzChangeCancel = new Button { Content = "Отмена" };
            button_pvzChangeCancel.Click += new RoutedEventHandler(button_pvzChangeCancel_Click);
            pvzPanel.Children.Add(button_pvzChangeCancel);
            grid_pvzChangePage.Children.Add(pvzPanel);
            Grid.SetRow(grid_pvzChangePage, 1);
            root.Children.Add(grid_pvzChangePage);

            // Рабочая страница
            grid_workPage = new Grid { Visibility = Visibility.Collapsed };
            StackPanel workPanel = new StackPanel();
            textBlock_printedEtiketka = new TextBlock { Text = "Распечатано: 0" };
            workPanel.Children.Add(textBlock_printedEtiketka);
            textBlock_etiketka = new TextBlock { Text = "Этикеток: 0" };
            workPanel.Children.Add(textBlock_etiketka);
            textBlock_printer = new TextBlock();
            workPanel.Children.Add(textBlock_printer);
            textBlock_sizeEtiketka = new TextBlock();
            workPanel.Children.Add(textBlock_sizeEtiketka);

            border_Work = new Border();
            grid_TabWidget = new Grid();
            StackPanel tabPanel = new StackPanel();

            StackPanel tabButtons = new StackPanel { Orientation = Orientation.Horizontal };
            button_tabAuto = new Button { Content = "Автоматическая печать" };
            button_tabAuto.Click += new RoutedEventHandler(button_tabAuto_Click);
            tabButtons.Children.Add(button_tabAuto);
            button_tabShtrih = new Button { Content = "Штрихкод / QR" };
            button_tabShtrih.Click += new RoutedEventHandler(button_tabShtrih_Click);
            tabButtons.Children.Add(button_tabShtrih);
            button_tabNumeric = new Button { Content = "Нумерация" };
            button_tabNumeric.Click += new RoutedEventHandler(button_tabNumeric_Click);
            tabButtons.Children.Add(button_tabNumeric);
            tabPanel.Children.Add(tabButtons);

            // Вкладка автоматической печати
            grid_tabAuto = new Grid();
            StackPanel autoPanel = new StackPanel();
            numericCorrectGorisontal_auto = new NumericUpDown { ToolTip = "Смещение печати по горизонтали, мм" };
            autoPanel.Children.Add(numericCorrectGorisontal_auto);
            numericCorrectVertical_auto = new NumericUpDown { ToolTip = "Смещение печати по вертикали, мм" };
            autoPanel.Children.Add(numericCorrectVertical_auto);
            button_sendAnaliticData = new Button { Content = "Сообщить об ошибке" };
            button_sendAnaliticData.Click += new RoutedEventHandler(button_sendAnaliticData_Click);
            autoPanel.Children.Add(button_sendAnaliticData);
            border_previewPrintAuto = new Border();
            image_previewPrintAuto = new System.Windows.Controls.Image();
            border_previewPrintAuto.Child = image_previewPrintAuto;
            autoPanel.Children.Add(border_previewPrintAuto);
            image_Work = new System.Windows.Controls.Image();
            autoPanel.Children.Add(image_Work);
            textBox_statusNotWork = new TextBlock { Text = "Автоматическое распознавание остановлено" };
            autoPanel.Children.Add(textBox_statusNotWork);
            textBox_statusWork = new TextBlock { Text = "Автоматическое распознавание запущено", Visibility = Visibility.Collapsed };
            autoPanel.Children.Add(textBox_statusWork);
            textBox_statusDescript = new TextBlock { Text = "Программа следит за экраном и печатает номер ячейки, как только он появится", Visibility = Visibility.Collapsed };
            autoPanel.Children.Add(textBox_statusDescript);
            textBox_settingsPrint_porog = new TextBlock { Text = "Минимальный номер для печати" };
            autoPanel.Children.Add(textBox_settingsPrint_porog);
            textBox_settingsPrint_defis = new TextBlock { Text = "OZON: печать номера после дефиса" };
            autoPanel.Children.Add(textBox_settingsPrint_defis);

            button_settingsPrint = new Button();
            button_settingsPrint.Click += new RoutedEventHandler(button_settingsPrint_Click);
            border_button_settingsPrint = new Border();
            textBlock_border_button_settingsPrint = new TextBlock { Text = "Настройки печати" };
            border_button_settingsPrint.Child = textBlock_border_button_settingsPrint;
            button_settingsPrint.Content = border_button_settingsPrint;
            autoPanel.Children.Add(button_settingsPrint);

            button_Start = new Button();
            button_Start.Click += new RoutedEventHandler(button_Start_Click);
            StackPanel startContent = new StackPanel { Orientation = Orientation.Horizontal };
            image_startStopAuto = new System.Windows.Controls.Image();
            startContent.Children.Add(image_startStopAuto);
            button_startAutoFind = new TextBlock();
            startContent.Children.Add(button_startAutoFind);
            button_Start.Content = startContent;
            autoPanel.Children.Add(button_Start);

            button_Stop = new Button { Content = "Остановить программу", Visibility = Visibility.Collapsed };
            button_Stop.Click += new RoutedEventHandler(button_Stop_Click);
            autoPanel.Children.Add(button_Stop);

            button_printLast = new Button();
            button_printLast.Click += new RoutedEventHandler(button_printLast_Click);
            textBlock_printLast = new TextBlock();
            button_printLast.Content = textBlock_printLast;
            autoPanel.Children.Add(button_printLast);

            grid_tabAuto.Children.Add(autoPanel);
            tabPanel.Children.Add(grid_tabAuto);

            // Вкладка печати штрихкода
            grid_tabPrinterShtrih = new Grid { Visibility = Visibility.Collapsed };
            StackPanel shtrihPanel = new StackPanel();
            numericCorrectGorisontal_shtrih = new NumericUpDown { ToolTip = "Смещение штрихкода по горизонтали, мм" };
            shtrihPanel.Children.Add(numericCorrectGorisontal_shtrih);
            numericCorrectVertical_shtrih = new NumericUpDown { ToolTip = "Смещение штрихкода по вертикали, мм" };
            shtrihPanel.Children.Add(numericCorrectVertical_shtrih);
            numericCorrectMarginLeftRight_shtrih = new NumericUpDown { ToolTip = "Отступ штрихкода от краёв этикетки, мм" };
            shtrihPanel.Children.Add(numericCorrectMarginLeftRight_shtrih);
            toggleSwitch_Vozvrat = new ToggleButton { Content = "Возврат (В-Т)" };
            toggleSwitch_Vozvrat.Click += new RoutedEventHandler(toggleSwitch_Vozvrat_Click);
            shtrihPanel.Children.Add(toggleSwitch_Vozvrat);
            comboBox_typeShtrih = new ComboBox { ItemsSource = new[] { "Code 128", "QR" }, SelectedIndex = 0, ToolTip = "Тип кода" };
            comboBox_typeShtrih.SelectionChanged += new SelectionChangedEventHandler(comboBox_typeShtrih_SelectionChanged);
            shtrihPanel.Children.Add(comboBox_typeShtrih);
            border_previewShtrih = new Border();
            image_previewPrintShtrih = new System.Windows.Controls.Image();
            border_previewShtrih.Child = image_previewPrintShtrih;
            shtrihPanel.Children.Add(border_previewShtrih);
            textBox_shtrihData = new TextBox { ToolTip = "Данные для кодирования" };
            textBox_shtrihData.TextChanged += new TextChangedEventHandler(textBox_shtrihData_TextChanged);
            shtrihPanel.Children.Add(textBox_shtrihData);
            comboBox_fontSizeShtrih = new ComboBox { ItemsSource = System.Linq.Enumerable.Range(1, 40), ToolTip = "Размер шрифта подписи" };
            comboBox_fontSizeShtrih.SelectionChanged += new SelectionChangedEventHandler(comboBox_fontSizeShtrih_SelectionChanged);
            shtrihPanel.Children.Add(comboBox_fontSizeShtrih);
            button_generateShtrih = new Button { Content = "Сгенерировать" };
            button_generateShtrih.Click += new RoutedEventHandler(button_generateShtrih_Click);
            shtrihPanel.Children.Add(button_generateShtrih);
            button_printShtrih = new Button { Content = "Печать" };
            button_printShtrih.Click += new RoutedEventHandler(button_printShtrih_Click);
            shtrihPanel.Children.Add(button_printShtrih);
            grid_tabPrinterShtrih.Children.Add(shtrihPanel);
            tabPanel.Children.Add(grid_tabPrinterShtrih);

            // Вкладка печати номеров
            grid_tabNumeric = new Grid { Visibility = Visibility.Collapsed };
            StackPanel numericPanel = new StackPanel();
            textBox_numberData = new TextBox { ToolTip = "Номер для печати" };
            numericPanel.Children.Add(textBox_numberData);
            checkBox_needUnderlineNumeration = new CheckBox { Content = "Подчёркивать номер" };
            numericPanel.Children.Add(checkBox_needUnderlineNumeration);
            button_printOneNumeric = new Button { Content = "Печать номера" };
            button_printOneNumeric.Click += new RoutedEventHandler(button_printOneNumeric_Click);
            numericPanel.Children.Add(button_printOneNumeric);
            textBox_numberBegin = new TextBox { ToolTip = "Первый номер последовательности" };
            textBox_numberBegin.PreviewKeyDown += new KeyEventHandler(textBox_WBMinimalValue_PreviewKeyDown);
            numericPanel.Children.Add(textBox_numberBegin);
            textBox_numberEnd = new TextBox { ToolTip = "Последний номер последовательности" };
            textBox_numberEnd.PreviewKeyDown += new KeyEventHandler(textBox_WBMinimalValue_PreviewKeyDown);
            numericPanel.Children.Add(textBox_numberEnd);
            button_printManyNumeric = new Button { Content = "Печать последовательности" };
            button_printManyNumeric.Click += new RoutedEventHandler(button_printManyNumeric_Click);
            numericPanel.Children.Add(button_printManyNumeric);
            grid_tabNumeric.Children.Add(numericPanel);
            tabPanel.Children.Add(grid_tabNumeric);

            grid_TabWidget.Children.Add(tabPanel);
            border_Work.Child = grid_TabWidget;
            workPanel.Children.Add(border_Work);
            grid_workPage.Children.Add(workPanel);
            Grid.SetRow(grid_workPage, 1);
            root.Children.Add(grid_workPage);

            // Страница настроек
            grid_settingsPage = new Grid { Visibility = Visibility.Collapsed, Background = System.Windows.Media.Brushes.White };
            StackPanel settingsPanel = new StackPanel();
            comboBox_printer = new ComboBox { ToolTip = "Принтер" };
            comboBox_printer.SelectionChanged += new SelectionChangedEventHandler(comboBox_printer_SelectionChanged);
            settingsPanel.Children.Add(comboBox_printer);
            comboBox_size = new ComboBox { ItemsSource = new[] { "58 x 40", "58 x 30", "40 x 30", "30 x 20", "43 x 25", "75 x 120" }, ToolTip = "Размер этикетки, мм" };
            comboBox_size.SelectionChanged += new SelectionChangedEventHandler(comboBox_size_SelectionChanged);
            settingsPanel.Children.Add(comboBox_size);
            button_settingsClose = new Button { Content = "Закрыть панель настроек" };
            button_settingsClose.Click += new RoutedEventHandler(button_settingsClose_Click);
            settingsPanel.Children.Add(button_settingsClose);

            stackPanel_switchStart = new StackPanel { Orientation = Orientation.Horizontal };
            radioButton_F4 = new RadioButton { Content = "F4" };
            radioButton_F4.Checked += new RoutedEventHandler(radioButton_F4_Checked);
            stackPanel_switchStart.Children.Add(radioButton_F4);
            radioButton_F5 = new RadioButton { Content = "F5" };
            radioButton_F5.Checked += new RoutedEventHandler(radioButton_F5_Checked);
            stackPanel_switchStart.Children.Add(radioButton_F5);
            settingsPanel.Children.Add(stackPanel_switchStart);

            numericUpDownDouble_timeoutAuto = new DoubleNumericUpDown { ToolTip = "Интервал распознавания, секунд" };
            settingsPanel.Children.Add(numericUpDownDouble_timeoutAuto);
            listView_marketplace = new ListView();
            listView_marketplace.MouseLeftButtonUp += new MouseButtonEventHandler(listView_marketplace_MouseLeftButtonUp);
            settingsPanel.Children.Add(listView_marketplace);
            button_testAutoFind = new Button { Content = "Тест распознавания" };
            button_testAutoFind.Click += new RoutedEventHandler(button_testAutoFind_Click_1);
            settingsPanel.Children.Add(button_testAutoFind);
            button_calibrationWBDesktop = new Button { Content = "Калибровка", Visibility = Visibility.Collapsed };
            button_calibrationWBDesktop.Click += new RoutedEventHandler(button_calibrationWBDesktop_Click);
            settingsPanel.Children.Add(button_calibrationWBDesktop);

            stackPanel_switchRepeatPrint = new StackPanel { Orientation = Orientation.Horizontal };
            radioButton_F6 = new RadioButton { Content = "F6" };
            radioButton_F6.Checked += new RoutedEventHandler(radioButton_F6_Checked);
            stackPanel_switchRepeatPrint.Children.Add(radioButton_F6);
            radioButton_F9 = new RadioButton { Content = "F9" };
            radioButton_F9.Checked += new RoutedEventHandler(radioButton_F9_Checked);
            stackPanel_switchRepeatPrint.Children.Add(radioButton_F9);
            settingsPanel.Children.Add(stackPanel_switchRepeatPrint);

            button_yandexTestLink = new Button { Content = "Self-test" };
            button_yandexTestLink.Click += new RoutedEventHandler(button_yandexTestLink_Click);
            settingsPanel.Children.Add(button_yandexTestLink);
            button_update = new Button { Content = "Обновить программу" };
            button_update.Click += new RoutedEventHandler(button_update_Click);
            settingsPanel.Children.Add(button_update);
            checkBox_remoteOcr = new CheckBox { Content = "Удалённое распознавание" };
            checkBox_remoteOcr.Checked += new RoutedEventHandler(checkBox_remoteOcr_Checked);
            checkBox_remoteOcr.Unchecked += new RoutedEventHandler(checkBox_remoteOcr_Unchecked);
            settingsPanel.Children.Add(checkBox_remoteOcr);
            grid_settingsPage.Children.Add(settingsPanel);
            Grid.SetRow(grid_settingsPage, 1);
            root.Children.Add(grid_settingsPage);

            // Сообщение об отправке
            grid_messageSend = new Grid { Visibility = Visibility.Collapsed };
            grid_fadeMessageSend = new Grid { Background = System.Windows.Media.Brushes.Gray, Opacity = 0.7 };
            grid_messageSend.Children.Add(grid_fadeMessageSend);
            StackPanel sendPanel = new StackPanel { Background = System.Windows.Media.Brushes.White, VerticalAlignment = VerticalAlignment.Center };
            image_sendStatus = new System.Windows.Controls.Image();
            sendPanel.Children.Add(image_sendStatus);
            textBlock_sendStatus = new TextBlock();
            sendPanel.Children.Add(textBlock_sendStatus);
            textBlock_sendStatusDescription = new TextBlock();
            sendPanel.Children.Add(textBlock_sendStatusDescription);
            button_MessageSendClose = new Button { Content = "Закрыть" };
            button_MessageSendClose.Click += new RoutedEventHandler(button_MessageSendClose_Click);
            sendPanel.Children.Add(button_MessageSendClose);
            grid_messageSend.Children.Add(sendPanel);
            Grid.SetRowSpan(grid_messageSend, 2);
            root.Children.Add(grid_messageSend);

            // Сообщение об ошибке
            grid_messageError = new Grid { Visibility = Visibility.Collapsed };
            grid_fadeMessage = new Grid { Background = System.Windows.Media.Brushes.Gray, Opacity = 0.7 };
            grid_messageError.Children.Add(grid_fadeMessage);
            StackPanel errorPanel = new StackPanel { Background = System.Windows.Media.Brushes.White, VerticalAlignment = VerticalAlignment.Center };
            textBox_error = new TextBlock();
            errorPanel.Children.Add(textBox_error);
            textBox_errorDescript = new TextBlock();
            errorPanel.Children.Add(textBox_errorDescript);
            label_linkCabinet = new Hyperlink(new Run("Личный кабинет"));
            label_linkCabinet.Click += new RoutedEventHandler(label_linkCabinet_Click);
            errorPanel.Children.Add(new TextBlock(label_linkCabinet));
            button_MessageBoxClose = new Button { Content = "Закрыть" };
            button_MessageBoxClose.Click += new RoutedEventHandler(button_MessageBoxClose_Click);
            errorPanel.Children.Add(button_MessageBoxClose);
            grid_messageError.Children.Add(errorPanel);
            Grid.SetRowSpan(grid_messageError, 2);
            root.Children.Add(grid_messageError);

            overlayControl = new OverlayTutorial.OverlayControl { Visibility = Visibility.Collapsed, IsHitTestVisible = false };
            Grid.SetRowSpan(overlayControl, 2);
            root.Children.Add(overlayControl);

            Content = root;
        }
    }
}
