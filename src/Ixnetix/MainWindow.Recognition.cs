/*
 * Reads order values off the screen for several marketplace layouts and sends them to printing.
 * autoFindRegion runs as a worker loop: it captures the screen into the shared screenshot field
 * and picks a local or remote recognizer by mode. It drops empty, "0" or below-minimum results,
 * shows a preview and marshals print onto the UI dispatcher. The recognizers use two kinds of
 * helpers: pixel scans over 24bpp locked bitmaps that find runs of rows or columns close to a
 * target colour, and Tesseract wrappers that turn a cropped bitmap into trimmed text. The helpers
 * share the fixedBetweenValue colour tolerance and the OCR engine fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Notification.Wpf;
using System.Windows.Media;
using Tesseract;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using Point = System.Windows.Point;
using SerialData = System.IO.Ports.SerialData;

namespace Ixnetix
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Finds the largest whole Arial size, counting down from 150 one point at a time, at which
        /// the measured text fits both maxWidth and maxHeight. The graphics object only supplies
        /// measurements. Each trial Font is disposed before the next is created, so no GDI handles
        /// are left behind. Returns the size, not a Font.
        /// </summary>
        private int ResizeFont(ref Graphics graphics, int maxWidth, int maxHeight, string text)
        {
            // 150 is the largest size tried. Text that already fits at 150 returns 150 with one
            // measurement.
            int fontSize = 150;
            Font font = new Font("Arial", fontSize); 
            SizeF textSize = graphics.MeasureString(text, font); 
            // Both dimensions must fit. Text that is narrow enough but too tall still shrinks. If
            // the text fits no positive size, the count reaches 0, and the Font constructor throws
            // ArgumentException for that size.
            while (textSize.Width > maxWidth || textSize.Height > maxHeight) { 

                fontSize--; 

                // The old font is released before it is replaced, because each Font holds a native
                // GDI+ handle.
                font.Dispose();
                font = new Font("Arial", fontSize); 

                textSize = graphics.MeasureString(text, font); 

            } 
            font.Dispose();
            return fontSize; 
        }

        /// <summary>
        /// Runs the general ocrengine over the bitmap and returns its text with surrounding
        /// whitespace and line breaks trimmed. On any failure it shows the exception text in a
        /// message box and returns an empty string, which autoFindRegion treats as "nothing found".
        /// </summary>
        private string ocr(Bitmap img)
        {
            try {
                // The Tesseract page must be disposed before the engine can process another image,
                // so the using block closes it once the text has been read.
                using (var page = ocrengine.Process(img))
                {
                    var text = page.GetText();
                    // GetText ends with a line break, and Trim strips it so the value can be
                    // compared to "0" or parsed as an int.
                    return text.Trim();
                }
            }
            catch (Exception ex)
            {
                // This message box blocks the calling thread until it is closed. From the worker
                // loop that pauses recognition.
                System.Windows.Forms.MessageBox.Show("Ошибка при распознавании символов: " + ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Same contract as ocr, but uses the ocrengine_word engine. Errors show a message box and
        /// return "".
        /// </summary>
        private string ocrLast(Bitmap img)
        {
            try
            {
                using (var page = ocrengine_word.Process(img))
                {
                    var text = page.GetText();
                    return text.Trim();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Ошибка при распознавании символов: " + ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Same contract as ocr, but uses the ocrengine_symbol engine, for crops that hold one
        /// character.
        /// </summary>
        private string ocrSingleSymbol(Bitmap img)
        {
            try
            {
                using (var page = ocrengine_symbol.Process(img))
                {
                    var text = page.GetText();
                    return text.Trim();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Ошибка при распознавании символов: " + ex.ToString());
            }

            return "";
        }


        /// <summary>
        /// Same contract as ocr, but uses the ocrengine_OZON engine.
        /// </summary>
        private string ocrOzon(Bitmap img)
        {
            try
            {
                using (var page = ocrengine_OZON.Process(img))
                {
                    var text = page.GetText();
                    return text.Trim();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Ошибка при распознавании символов: " + ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Returns a new 1×1 bitmap. The caller owns it and should dispose it.
        /// </summary>
        private Bitmap getRegion()
        {
            return new Bitmap(1, 1);
        }

        /// <summary>
        /// Bitmap.Clone returns object, so the result is cast back. The copy is a separate Bitmap
        /// that the caller must dispose apart from the source.
        /// </summary>
        private Bitmap CloneBitmap(Bitmap source)
        {
            return (Bitmap)source.Clone();
        }

        /// <summary>
        /// Body of the background recognition thread. Each pass captures the screen, runs the
        /// mode's recogniser and filters the text. Text that passes is previewed and printed.
        /// Errors inside a pass are logged and the loop carries on. Only a thread abort ends the
        /// method.
        /// </summary>
        private void autoFindRegion()
        {
            try
            {
                while (true)
                {
                    // The loop always waits one interval first. When flagRun is off it waits a
                    // second interval, so a paused loop polls every two intervals. Interval is in
                    // seconds, so 0.6 waits 600 ms.
                    Thread.Sleep((int)(interval * 1000));
                    // flagRun is read without a lock on each pass. Clearing it from another thread
                    // pauses recognition without stopping the thread.
                    if (flagRun == false)
                    {
                        Thread.Sleep((int)(interval * 1000));
                        continue; }
                    try{
                        // getScreen refreshes the shared screenshot field, which every recogniser
                        // below receives by ref.
                        getScreen();
                        // A zero-width capture is treated as "no frame" and the pass is skipped.
                        // The loop then goes straight back to the sleep.
                        if (screenshot.Width == 0){
                            continue;}
                        string txt = "";
                        // Each mode passes its own target colour, which the recognisers use to
                        // locate the area to read. isRemoteOcr only switches between the remote
                        // and local variant of the same mode. A mode that matches no case leaves
                        // txt empty, so the pass ends at the empty check.
                        switch (mode)
                        {
                            case MARKETPLACE_MODE.WILDBERRIES_NPOS:
                                if (isRemoteOcr)
                                {
                                    txt = ocrFromBitmapWildberriesNPOSRemote(ref screenshot, "#000000");
                                } else
                                {
                                    txt = ocrFromBitmapWildberriesNPOS(ref screenshot, "#000000");
                                }
                                break;

                            case MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS:
                                if (isRemoteOcr)
                                {
                                    txt = ocrFromBitmapWildberriesNPOSPlusRemote(ref screenshot, "#8f46db", false);//8f46db - object color
                                }
                                else
                                {
                                    txt = ocrFromBitmapWildberriesNPOSPlus(ref screenshot, "#8f46db");//8f46db - object color
                                }
                                break;

                            case MARKETPLACE_MODE.WILDBERRIES_DESKTOP:
                                if (isRemoteOcr)
                                {
                                    txt = ocrFromBitmapWildberriesDesktopRemote(ref screenshot, "#EFF1F4");
                                }  else
                                {
                                    txt = ocrFromBitmapWildberriesDesktop(ref screenshot, "#EFF1F4");
                                }
                                break;

                            case MARKETPLACE_MODE.OZON:
                                if (isRemoteOcr)
                                {
                                    txt = ocrFromBitmapOzonRemote(ref screenshot, "#CDDCE0");
                                } else
                                {
                                    txt = ocrFromBitmapOzon(ref screenshot, "#CDDCE0");
                                }
                                break;

                            case MARKETPLACE_MODE.YANDEX:
                                if (isRemoteOcr)
                                {
                                    txt = ocrFromBitmapYMRemote(ref screenshot, "#FFCC00", false);
                                } else
                                {
                                    txt = ocrFromBitmapYM(ref screenshot, "#FFCC00", false);
                                }
                                break;

                            case MARKETPLACE_MODE.YANDEX_PARTNER:
                                if (isRemoteOcr)
                                {
                                    txt = ocrFromBitmapYMPartnerRemote(ref screenshot, "#209a6c", false);
                                } else
                                {
                                    txt = ocrFromBitmapYMPartner(ref screenshot, "#209a6c", false);
                                }
                            break;
                        }

                        // isWB marks a value at or below the configured minimum, which is then
                        // discarded. Despite the name it is also set for the Ozon and Yandex
                        // modes.
                        bool isWB = false;
                        
                            // The minimum check runs only when isCheckPrintWBMinimalValue is on
                            // and there is real text. If dataSafe["WBMinimalValue"] does not parse
                            // as an int, no value is filtered.
                            if (txt != "" && txt != "0" && isCheckPrintWBMinimalValue)
                            {
                                switch (mode)
                                {
                                    case MARKETPLACE_MODE.WILDBERRIES_DESKTOP:
                                    case MARKETPLACE_MODE.WILDBERRIES_NPOS:
                                    case MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS:
                                        int number = 0;
                                        // Wildberries text must be a plain integer. For example,
                                        // "150" with a minimum of "200" gives 150 <= 200, so it is
                                        // dropped. Text that does not parse, such as "15a", skips
                                        // the check and is printed as read.
                                        if (int.TryParse(txt, out number))
                                        {
                                            int wb = 0;
                                            if (int.TryParse(dataSafe["WBMinimalValue"], out wb)){
                                                if (number <= wb)
                                                {
                                                    isWB = true;
                                                }
                                            }
                                        }
                                        break;
                                    case MARKETPLACE_MODE.OZON:
                                        // Ozon text containing the Cyrillic "Д" or "о" leaves the
                                        // switch before any comparison, so it is never filtered by
                                        // the minimum.
                                        if (txt.Contains("Д") || txt.Contains("о"))
                                        {
                                            break;
                                        }
                                        string res = txt;
                                        // Only the part before the first hyphen is compared.
                                        // "123-45" is compared as 123. Text that starts with a
                                        // hyphen gives an empty string, which does not parse, so
                                        // it is kept.
                                        if (txt.Contains("-"))
                                            res = txt.Substring(0, txt.IndexOf("-"));

                                        // Попытка преобразования строки в целое число
                                        int number_OZON = 0;

                                        // The whole Ozon text is still printed when it passes.
                                        // Only the comparison uses the trimmed prefix.
                                        if (int.TryParse(res, out number_OZON))
                                        {
                                            int OZON = 0;
                                            if (int.TryParse(dataSafe["WBMinimalValue"], out OZON))
                                            {
                                                if (number_OZON <= OZON)
                                                {
                                                    isWB = true;
                                                }
                                            }
                                        }
                                        break;

                                    case MARKETPLACE_MODE.YANDEX:
                                    case MARKETPLACE_MODE.YANDEX_PARTNER:
                                        // Сравнивается часть после дефиса ("A-12" -> "12"), без
                                        // дефиса - весь текст.
                                        string yandex_num_str = txt.Substring(txt.IndexOf("-") + 1);

                                        // Попытка преобразования строки в целое число
                                        int yandex_num = 0;

                                        // With a minimum of 50, "A-12" compares 12 <= 50 and is
                                        // dropped. "A-75" passes. "A-B" does not parse and is
                                        // kept.
                                        if (int.TryParse(yandex_num_str, out yandex_num))
                                        {
                                            int yandex_res = 0;
                                            if (int.TryParse(dataSafe["WBMinimalValue"], out yandex_res))
                                            {
                                                if (yandex_num <= yandex_res)
                                                {
                                                    isWB = true;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }

                            // Clearing txt sends filtered values into the same skip path as empty
                            // results.
                            if (isWB == true)
                            {
                                txt = "";
                            }
                        
                                // A bare "0" is treated as no reading, in every mode.
                                if (txt == "" || txt == "0")
                        {
                            continue;
                        }

                        // previewImage runs here on the worker thread, before the print call is
                        // dispatched.
                        previewImage(txt);

                        Action printAction = () => {
                            print(txt, false, false, true);
                        };

                        // print runs on the UI thread. Dispatcher.Invoke is synchronous, so the
                        // next capture waits until printing returns. The lambda captures this
                        // pass's txt.
                        this.Dispatcher.Invoke(printAction);
                    }
                    catch (Exception ex) {
                        // Errors from capture, recognition or printing are logged with the inner
                        // exception message when there is one, and the next pass proceeds.
                        if(ex.InnerException == null)
                            Log("Exception on thread find " + ex.Message + " trace: " + traceException(ex));
                        else
                            Log("Exception on thread find " + ex.Message + " Inner exception " + ex.InnerException.Message + " trace: " + traceException(ex));
                        continue;}
                }
            }
            catch (ThreadAbortException ex)
            {
                // A ThreadAbortException raised during Sleep lands here directly. One raised
                // inside the inner try is first logged by the general handler and then re-raised
                // by the runtime, so it also ends here and the loop stops.
                Log("Поток-работник: прерван ThreadAbortException " + ex.Message);
                Console.WriteLine("Поток-работник: прерван");
            }
        }

        //Crucial method for making the best of out program: граница диапазона строк
        private List<RangeStruct> getRangeSymbol(Bitmap bitmap, System.Drawing.Color color,bool needOnly = true){

            // Returns column runs where at least 7 pixels match the colour within
            // fixedBetweenValue. Each run is paired with the vertical extent of all matching
            // pixels in the bitmap. With needOnly it returns only the leftmost run. The result is
            // empty when no column reaches the threshold.
            var width = bitmap.Width;var height = bitmap.Height;
            // LockBits with Format24bppRgb presents the data as 3 bytes per pixel whatever the
            // source format, which is what the pointer arithmetic below assumes.
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                 System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            int yBegin = bitmap.Height; int yEnd = 0;
            int xBegin = bitmap.Width; int xEnd = 0;
            // columnSums[x] counts matching pixels in column x over all rows.
            int[] columnSums = new int[bitmap.Width];
            try
            {
            unsafe
            {
                IntPtr ptr = bitmapData.Scan0;
                byte* p = (byte*)ptr.ToPointer();
                // p walks the pixels of the current row and pp keeps the row start. Rows can be
                // padded beyond width*3 bytes, so the next row is reached by adding Stride to pp,
                // not by continuing with p.
                byte* pp = (byte*)ptr.ToPointer();
                System.Drawing.Color c = color;
                var cg = c.G;
                var cb = c.B;
                var cr = c.R;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        byte b = *(p++);
                        byte g = *(p++);
                        byte r = *(p++);

                        // Pixels are stored in memory as blue, green, red.
                        if (
                            (Math.Abs(r - cr) < fixedBetweenValue) &&
                            (Math.Abs(cb - b) < fixedBetweenValue) &&
                            (Math.Abs(cg - g) < fixedBetweenValue)
                            )
                        {
                            // The bounding box takes in every matching pixel, including pixels in
                            // columns that later fall below the threshold. Scattered matches can
                            // therefore stretch the vertical range returned with every run.
                            columnSums[x]++;
                            if (x > xEnd)
                            {
                                xEnd = x;
                            }
                            if(x < xBegin)
                            {
                                xBegin = x;
                            }
                            if (y > yEnd)
                            {
                                yEnd = y;
                            }
                            if(y < yBegin)
                            {
                                yBegin = y;
                            }
                        }
                    }
                    // The move to the next row uses Stride, the padded row length in bytes, so the
                    // padding bytes after the last pixel are skipped.
                    pp += bitmapData.Stride;
                    p = pp;
                }
            }
            }
            finally
            {
                // The bits are unlocked in finally, so the bitmap stays usable even if the scan
                // throws.
                bitmap.UnlockBits(bitmapData);
            }

            // A column counts as part of a line when at least 7 of its pixels match.
            double threshold = 7; // порог для классификации столбцов, как часть линии

            List<Range> columnRanges = new List<Range>();
            int startIndex = -1; int endIndex = -1;

            //цикл который перебирает столбцы в определенной строке и проверяет суммы столбцов на превышение порога
            //Заново запись в columnRanges

            for (int i = 0; i < columnSums.Length; i++)
            {
                // Adjacent qualifying columns join one run. For example, sums [0,8,9,3,7,7,0] give
                // runs 1–2 and 4–5, because column 3 (3 matches) closes the first run.
                if (columnSums[i] >= threshold)
                {
                    if (startIndex == -1)
                    {
                        startIndex = i;
                    }
                    endIndex = i;
                } 
                else if (startIndex != -1)
                {
                    columnRanges.Add(new Range(startIndex, endIndex));
                    startIndex = -1; endIndex = -1;
                }
            }

            // A run that reaches the right edge of the image has not been closed by a low column,
            // so it is added here.
            if (startIndex != -1)
            {
                columnRanges.Add(new Range(startIndex, endIndex));
            }

            // No qualifying column means no result. The vertical bounds are not used in that case.
            if(columnRanges.Count == 0)
            {
                return new List<RangeStruct>();
            }

            // yBegin..yEnd comes from the pixel scan, not from the column runs. Every returned
            // struct shares the same vertical range.
            Range verticalRang = new Range(yBegin, yEnd);

            // columnRanges is built left to right, so index 0 is the leftmost run.
            if (needOnly == true)
            {
                return new List<RangeStruct>(){
                        new RangeStruct(columnRanges[0],verticalRang)
                    };                
            } else
            {
                List<RangeStruct> rangeLast = new List<RangeStruct>();
                foreach (Range range in columnRanges)
                {
                    rangeLast.Add(new RangeStruct(range, verticalRang));
                }
                return rangeLast;
            }
        }

        /// <summary>
        /// Scans one row, beginY, from x = 0 up to but not including beginX. Returns the rightmost
        /// x there whose pixel matches the colour within fixedBetweenValue, or -1 when none does.
        /// For example, matches at 10, 11 and 40 with beginX 50 give 40.
        /// </summary>
        private int findLineBegin(Bitmap bitmap, System.Drawing.Color color, int beginX, int beginY)
        {

            // A beginX at or past the bitmap width is refused with a message box and -1, before
            // the bitmap is locked.
            if (beginX >= bitmap.Width) {
                System.Windows.Forms.MessageBox.Show("Неверные параметры в метода finLineBegin - выход за границы Bitmap ");
                return -1;
            }

            // Every matching x is collected in increasing order, so the last entry is the match
            // nearest to beginX.
            List<int> indexColor = new List<int>();

            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                       System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {
            unsafe
            {
                IntPtr ptr = bitmapData.Scan0;
                for (int y = 0; y < beginY; y++)
                {
                    // Stepping Scan0 forward by Stride beginY times lands on the first byte of row
                    // beginY.
                    ptr += bitmapData.Stride;
                }
                byte* p = (byte*)ptr.ToPointer();

                System.Drawing.Color c = color;
                var cg = c.G;
                var cb = c.B;
                var cr = c.R;

                for (int x = 0; x < beginX; x++)
                {
                    byte b = *(p++);
                    byte g = *(p++);

                    // The first byte of each pixel is blue and the second is green. The third
                    // byte is red and is read inline against cr. The order of the three reads
                    // matters.
                    if (
                        (Math.Abs(*(p++) - cr) < fixedBetweenValue) &&
                        (Math.Abs(cb - b) < fixedBetweenValue) &&
                        (Math.Abs(cg - g) < fixedBetweenValue)
                        )
                    {
                        indexColor.Add(x);
                    }
                }
            }
            }
            finally
            {
                // The bits are unlocked in finally, so the bitmap stays usable even if the scan
                // throws.
                bitmap.UnlockBits(bitmapData);
            }
            if (indexColor.Count > 0)
            {
                return indexColor[indexColor.Count - 1];
            } else
            {
                return -1;
            }
            
        }

        /// <summary>
        /// Returns the first row, scanning top-down, that has a pixel matching the colour inside
        /// the column band from width*minXCoeff to width*maxXCoeff, both ends included. Rows within
        /// the window caption height plus 20 pixels of the top are skipped. Returns -1 when nothing
        /// matches or when an exception is thrown.
        /// </summary>
        private int getFirstColorFromCenter(ref Bitmap bitmap, System.Drawing.Color color, double minXCoeff = 0.2, double maxXCoeff = 0.22){
            try
            {
                var width = bitmap.Width; var height = bitmap.Height;
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                             System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // The caption height comes from the Windows system settings, so the skipped top
                // strip changes with system scaling and theme.
                var upperSystemIndentCaption = System.Windows.Forms.SystemInformation.CaptionHeight + 20;
                unsafe
                {
                    IntPtr ptr = bitmapData.Scan0;

                    // With the defaults and a 1000-pixel-wide image, the band is columns 200
                    // through 220.
                    int minXIndex = (int)(width * minXCoeff);
                    int maxXIndex = (int)(width * maxXCoeff);

                    byte* p = (byte*)ptr.ToPointer();

                    byte* pp = (byte*)ptr.ToPointer();

                    System.Drawing.Color c = color;
                    var cg = c.G;
                    var cb = c.B;
                    var cr = c.R;


                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            byte b = *(p++);
                            byte g = *(p++);
                            byte r = *(p++);

                            // The first hit, scanning rows top-down and columns left to right,
                            // ends the search.
                            if (
                                //Если строка в зоне захвата
                                (y > upperSystemIndentCaption) &&
                                //Если стролбец на доступной ширине
                                ((x >= minXIndex) && (x <= maxXIndex)) &&
                                ///Если цвет совпадает
                                (Math.Abs(r - cr) < fixedBetweenValue) &&
                                (Math.Abs(cb - b) < fixedBetweenValue) &&
                                (Math.Abs(cg - g) < fixedBetweenValue)
                                )
                            {
                                // The match returns from inside the pixel loop, so the bits are
                                // unlocked here before leaving.
                                bitmap.UnlockBits(bitmapData);

                                return y;

                            }
                        }
                        pp += bitmapData.Stride;
                        p = pp;
                    }
                }

                bitmap.UnlockBits(bitmapData);
            }
            catch (Exception ex)
            {
            }
            return -1;
        }

        /// <summary>
        /// Returns runs of rows where at least threshold pixels inside the percentage window match
        /// the colour. Only runs whose length() exceeds 5 are kept. The fixedBetweenValue
        /// parameter, 5 by default, hides the field of the same name, so the tolerance here is set
        /// per call. Any exception yields an empty list.
        /// </summary>
        private List<Range> getListRangeYColorNew(ref Bitmap bitmap, System.Drawing.Color color, double threshold = 7,
            float minYPercent = 0f,
            float maxYPercent = 1f,
            float minXPercent = 0f,
            float maxXPercent = 1f,
            int fixedBetweenValue = 5){

            try
            {
                var width = bitmap.Width; var height = bitmap.Height;
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                             System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                int[] rowSums = new int[bitmap.Height];
                unsafe
                {
                    IntPtr ptr = bitmapData.Scan0;

                    // Percentages are fractions of the size. With height 800 and minYPercent 0.25,
                    // rows from 200 count. The cast truncates toward zero.
                    int minX = (int)(width * minXPercent);
                    int maxX = (int)(width * maxXPercent);

                    int minY = (int)(height * minYPercent);
                    int maxY = (int)(height * maxYPercent);

                    byte* p = (byte*)ptr.ToPointer();

                    byte* pp = (byte*)ptr.ToPointer();

                    System.Drawing.Color c = color;
                    var cg = c.G;
                    var cb = c.B;
                    var cr = c.R;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            byte b = *(p++);
                            byte g = *(p++);
                            byte r = *(p++);

                            // The bounds are inclusive at both ends, so a maxYPercent of 1 lets y
                            // reach the last row.
                            if (!(y < minY || y > maxY || x < minX || x > maxX) &&
                                (Math.Abs(r - cr) < fixedBetweenValue) &&
                                (Math.Abs(cb - b) < fixedBetweenValue) &&
                                (Math.Abs(cg - g) < fixedBetweenValue)
                                )
                            {
                                // Pixels outside the window are still read so that p advances, but
                                // they add nothing to rowSums.
                                rowSums[y]++;
                            }
                        }
                        pp += bitmapData.Stride;
                        p = pp;
                    }
                }
                bitmap.UnlockBits(bitmapData);
                List<Range> rowRanges = new List<Range>();
                int startIndex = -1; int endIndex = -1;

                // The run grouping matches the other scans: consecutive rows at or above threshold
                // form one Range, and the first row below it closes that Range.
                for (int i = 0; i < rowSums.Length; i++)
                {
                    if (rowSums[i] >= threshold)
                    {
                        if (startIndex == -1)
                        {
                            startIndex = i;
                        }
                        endIndex = i;
                    }
                    else if (startIndex != -1)
                    {
                        rowRanges.Add(new Range(startIndex, endIndex));
                        startIndex = -1; endIndex = -1;
                    }
                }

                if (startIndex != -1)
                {
                    rowRanges.Add(new Range(startIndex, endIndex));
                }

                List<Range> rangeResult = new List<Range>();
                for (int i = 0; i < rowRanges.Count; i++)
                {
                    // Runs of length() 5 or less are dropped as too thin to be a line of content.
                    if (rowRanges[i].length() > 5)
                    {
                        rangeResult.Add(rowRanges[i]);
                    }

                }
                rowRanges = rangeResult;
                return rowRanges;
            }
            catch (Exception ex)
            {
            }
            return new List<Range>();
        }

        /// <summary>
        /// Like getListRangeYColorNew, but with a fixed window. Only columns up to 90% of the width
        /// (inclusive) and rows from minY downward are counted. The parameter fixedBetweenValue
        /// again hides the field.
        /// </summary>
        private List<Range> getListRangeYColor(ref Bitmap bitmap, System.Drawing.Color color, double threshold = 7, int fixedBetweenValue = 5, int minY = 0)
        {
            try
            {
                var width = bitmap.Width; var height = bitmap.Height;
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                             System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                int[] rowSums = new int[bitmap.Height];
                unsafe
                {
                    IntPtr ptr = bitmapData.Scan0;

                    // For a 1000-pixel-wide image this is 900. Columns 0 to 900 count and the
                    // rightmost tenth is ignored.
                    int minXIndex = (int)(width * 0.9);


                    byte* p = (byte*)ptr.ToPointer();

                    byte* pp = (byte*)ptr.ToPointer();

                    System.Drawing.Color c = color;
                    var cg = c.G;
                    var cb = c.B;
                    var cr = c.R;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            byte b = *(p++);
                            byte g = *(p++);
                            byte r = *(p++);

                            if (
                                (y >= minY) &&
                                (x <= minXIndex) &&
                                (Math.Abs(r - cr) < fixedBetweenValue) &&
                                (Math.Abs(cb - b) < fixedBetweenValue) &&
                                (Math.Abs(cg - g) < fixedBetweenValue)
                                )
                            {
                                // rowSums is sized to the full height, so rows above minY simply
                                // stay at zero and can't start a run.
                                rowSums[y]++;
                            }
                        }
                        pp += bitmapData.Stride;
                        p = pp;
                    }
                }
                bitmap.UnlockBits(bitmapData);
                List<Range> rowRanges = new List<Range>();
                int startIndex = -1; int endIndex = -1;

                for (int i = 0; i < rowSums.Length; i++)
                {
                    if (rowSums[i] >= threshold)
                    {
                        if (startIndex == -1)
                        {
                            startIndex = i;
                        }
                        endIndex = i;
                    }
                    else if (startIndex != -1)
                    {
                        rowRanges.Add(new Range(startIndex, endIndex));
                        startIndex = -1; endIndex = -1;
                    }
                }

                if (startIndex != -1)
                {
                    rowRanges.Add(new Range(startIndex, endIndex));
                }

                List<Range> rangeResult = new List<Range>();
                for (int i = 0; i < rowRanges.Count; i++)
                {
                    // Only runs whose length() is over 5 are returned.
                    if (rowRanges[i].length() > 5)
                    {
                        rangeResult.Add(rowRanges[i]);
                    }

                }
                rowRanges = rangeResult;
                return rowRanges;
            }
            catch (Exception ex)
            {
            }
            return new List<Range>();
        }

        /// <summary>
        /// Mirror of the row scan: it counts pixels that differ from the colour in at least one
        /// channel by fixedBetweenValue or more. The result is runs of rows that hold at least
        /// threshold pixels unlike the colour, usually a background, with runs of length() 5 or
        /// less dropped. Errors yield an empty list.
        /// </summary>
        private List<Range> getListRangeYColorNegative(ref Bitmap bitmap, System.Drawing.Color color, double threshold = 7, int fixedBetweenValue = 5)
        {
            try
            {
                var width = bitmap.Width; var height = bitmap.Height;
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                             System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                int[] rowSums = new int[bitmap.Height];
                unsafe
                {
                    IntPtr ptr = bitmapData.Scan0;


                    byte* p = (byte*)ptr.ToPointer();

                    byte* pp = (byte*)ptr.ToPointer();
                    System.Drawing.Color c = color;
                    var cg = c.G;
                    var cb = c.B;
                    var cr = c.R;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            byte b = *(p++);
                            byte g = *(p++);
                            byte r = *(p++);

                            if (
                                (Math.Abs(r - cr) >= fixedBetweenValue) ||
                                (Math.Abs(cb - b) >= fixedBetweenValue) ||
                                (Math.Abs(cg - g) >= fixedBetweenValue)
                                )
                            {
                                // One channel at or past the tolerance is enough to count the
                                // pixel. This is the negation of the all-three-channels match used
                                // in the other scans.
                                rowSums[y]++;
                            }
                        }
                        pp += bitmapData.Stride;
                        p = pp;
                    }
                }
                bitmap.UnlockBits(bitmapData);
                List<Range> rowRanges = new List<Range>();
                int startIndex = -1; int endIndex = -1;

                // Rows are grouped into runs in the same way as the positive scans, but on the
                // count of non-matching pixels.
                for (int i = 0; i < rowSums.Length; i++)
                {
                    if (rowSums[i] >= threshold)
                    {
                        if (startIndex == -1)
                        {
                            startIndex = i;
                        }
                        endIndex = i;
                    }
                    else if (startIndex != -1)
                    {
                        rowRanges.Add(new Range(startIndex, endIndex));
                        startIndex = -1; endIndex = -1;
                    }
                }

                if (startIndex != -1)
                {
                    rowRanges.Add(new Range(startIndex, endIndex));
                }

                List<Range> rangeResult = new List<Range>();
                for (int i = 0; i < rowRanges.Count; i++)
                {
                    if (rowRanges[i].length() > 5)
                    {
                        rangeResult.Add(rowRanges[i]);
                    }

                }
                rowRanges = rangeResult;
                return rowRanges;
            }
            catch (Exception ex)
            {
            }
            return new List<Range>();
        }

        /// <summary>
        /// Counts matching pixels per column, only in rows after rangeYLimit.StartIndex up to and
        /// including EndIndex. Runs of columns at or above threshold are then returned when their
        /// length() is at least 3. Errors yield an empty list.
        /// </summary>
        private List<Range> getListRangeXColor(ref Bitmap bitmap, System.Drawing.Color color, Range rangeYLimit = null, double threshold = 7, int fixedBetweenValue = 5)
        {
            try
            {
                var width = bitmap.Width; var height = bitmap.Height;
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                             System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                int[] columnSums = new int[bitmap.Width]; //clm sums
                unsafe
                {
                    IntPtr ptr = bitmapData.Scan0;

                    //Если ранг нулевой: то все данные равны 0, чтобы не взять не то
                    int start = 0;

                    //Если ранг нулевой: то все данные равны высоте картинки,  чтобы взять все результаты
                    int end = height;

                    // With no limit the row band is 0 to height. Because the lower bound is
                    // exclusive, row 0 is never counted, and neither is the StartIndex row of a
                    // given limit.
                    if (rangeYLimit != null)
                    {
                        start = rangeYLimit.StartIndex;
                        end = rangeYLimit.EndIndex;
                    }

                    byte* p = (byte*)ptr.ToPointer();

                    byte* pp = (byte*)ptr.ToPointer();

                    System.Drawing.Color c = color;
                    var cg = c.G;
                    var cb = c.B;
                    var cr = c.R;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            byte b = *(p++);
                            byte g = *(p++);
                            byte r = *(p++);

                            if (
                                (y > start && y <= end) &&
                                    (Math.Abs(r - cr) < fixedBetweenValue) &&
                                    (Math.Abs(cb - b) < fixedBetweenValue) &&
                                    (Math.Abs(cg - g) < fixedBetweenValue)
                                )
                            {
                                // Only columns are tallied here. Which rows matched is not kept.
                                columnSums[x]++;
                            }
                        }
                        pp += bitmapData.Stride;
                        p = pp;
                    }
                }
                bitmap.UnlockBits(bitmapData);

                List<Range> columnRanges = new List<Range>();
                int startIndex = -1; int endIndex = -1;

                // Consecutive columns at or above threshold form a run, closed by the first column
                // below it. A run that reaches the right edge is added after the loop.
                for (int i = 0; i < columnSums.Length; i++)
                {
                    if (columnSums[i] >= threshold)
                    {
                        if (startIndex == -1)
                        {
                            startIndex = i;
                        }
                        endIndex = i;
                    }
                    else if (startIndex != -1)
                    {
                        columnRanges.Add(new Range(startIndex, endIndex));
                        startIndex = -1; endIndex = -1;
                    }
                }

                if (startIndex != -1)
                {
                    columnRanges.Add(new Range(startIndex, endIndex));
                }
                
                List<Range> rangeResult = new List<Range>();
                for (int i = 0; i < columnRanges.Count; i++)
                {
                    // The column filter is looser than the row filters, keeping runs of length() 3
                    // or more, so narrow glyph strokes survive.
                    if (columnRanges[i].length() >= 3)
                    {
                        rangeResult.Add(columnRanges[i]);
                    }
                }
                columnRanges = rangeResult;
                return columnRanges;
            }
            catch (Exception ex)
            {
            }
            return new List<Range>();
        }
    }
}
