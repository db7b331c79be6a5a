/*
 * Reads a number, digit by digit, from a screen bitmap. Each reader works in four steps: it finds
 * a colored field or several boxes, crops them, cleans up each cropped symbol and pads it with a
 * white margin, then runs a single-symbol recognizer on it. The digits that parse are put together
 * in order into a decimal integer, which is returned as a string, and an empty string means no
 * field was found. Every intermediate bitmap is disposed by the step that replaces it. The file
 * also holds an aspect-ratio helper, margin-setting handlers that save their values, and window
 * dragging.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ixnetix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // NPOS32-образное распознавание (белые циферки на фиолетовом)
        public string ocrFromBitmapWildberriesNPOSPlus(ref Bitmap bitmap, string color = "#8f46db")
        {
            // Reads up to five boxes that each hold one symbol. It first looks for boxes of the
            // given color and trims them at the widest gap. If no boxes of that color are found,
            // the else branch repeats the search with a second fixed color and a different recolor
            // step. Either way it returns the digits as a number string, or "" when no usable box
            // remains.
            LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus screen width {bitmap.Width} height {bitmap.Height}");
            // Whether this first pass returns any range picks the branch. The box list it returns
            // is filtered and trimmed below, but it is not searched again.
            var ranges = getRangeNew(bitmap, ColorTranslator.FromHtml(color), false);
            if (ranges.Count > 0)
            {
                var tempRange = new List<RangeStruct>();
                for (int i = 0; i < ranges.Count; i++)
                {
                    // Keeps only ranges longer than 5 on both axes, so specks and thin lines are
                    // not treated as symbol boxes. The same filter is used in every reader in this
                    // file.
                    if ((ranges[i].x.length() > 5) && (ranges[i].y.length() > 5))
                        tempRange.Add(ranges[i]);
                }
                ranges.Clear();
                ranges = tempRange;

                LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus get range complete, count {ranges.Count}");
                if (ranges.Count == 0)
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus not range");
                    return "";
                }

                if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus null range");
                    return "";
                }

                // определяем интервалы между квадратиками и делим между квадратиками
                if (ranges.Count > 5)
                    ranges = ranges.GetRange(0, 5);
       
                // Each gap is the next box's start minus the previous box's end. For example,
                // boxes starting at 0, 30, 60 and 130, each ending 20 later, give gaps [10, 10,
                // 50]. The maximum, 50, is at index 2, so only the first three boxes are kept and
                // the box after the widest gap is dropped.
                List<int> intervals = new List<int>();
                int intervalEndPos = ranges.Count;
                for (int i = 1; i < ranges.Count; i++)
                {
                    intervals.Add(ranges[i].x.StartIndex - ranges[i - 1].x.EndIndex);
                }

                if (intervals.Count > 2)
                {
                    int max = intervals.Max();
                    int maxIdx = intervals.IndexOf(max);
                    if (ranges.Count > 3)
                        intervalEndPos = maxIdx + 1;
                    // intervals.Count > 2 means there are at least four ranges, so the
                    // ranges.Count > 3 test holds whenever this block runs. The ranges after the
                    // widest gap are then removed.
                    ranges.RemoveRange(intervalEndPos, ranges.Count - intervalEndPos);

                }

                // выходной массив
                List<int> listOut = new List<int>();

                // уточнение по Х
                for (int i = 0; i < ranges.Count; i++)
                {
                    // Each range is grown by 1 on both axes before cropping, so a symbol's outer
                    // edge is not cut off.
                    ranges[i].x.expand(1);
                    ranges[i].y.expand(1);
                }

                // список ранжов без фона
                int firstWidth = 0;
                foreach (var obj in ranges)
                {
                    Bitmap tempField = null;
                    int padding = 4;

                    // The crop moves 4 px left only when the result stays above 0. A box starting
                    // at 100 crops from 96, but one starting at 3 or 4 keeps its own start,
                    // because 3 - 4 and 4 - 4 are not above 0.
                    int _x = obj.x.StartIndex;
                    if (_x - padding > 0)
                        _x -= padding;

                    int _width = obj.x.length();
                    // Adds 4 px on each side when the padded width is no wider than the whole
                    // screen. The crop is then clamped to the right edge of the screen.
                    if (_width + (padding * 2) <= bitmap.Width)
                        _width += (padding * 2);
                    if (_x + _width > bitmap.Width)
                        _width = bitmap.Width - _x;

                    tempField = bitmap.Clone(
                        new Rectangle(_x, obj.y.StartIndex, _width, obj.y.length()),
                        bitmap.PixelFormat);

                    // The length of the first range returned for the cropped box is compared
                    // across boxes. A box for which nothing is returned is skipped without
                    // producing a digit.
                    var lastRangeBlackY = getListRangeYColorNew(ref tempField, ColorTranslator.FromHtml(color), 1.0);

                    var tempCnt = lastRangeBlackY.Count();
                    if (tempCnt == 0)
                    {
                        tempField.Dispose();
                        continue;
                    }

                    // A firstWidth of 0 means no box has been measured yet. The first measured box
                    // sets the reference; after that, a box differing by more than 3 ends the
                    // loop. For example, with a reference of 20, a length of 24 stops reading
                    // there and keeps the digits read so far.
                    if (firstWidth == 0)
                    {
                        firstWidth = lastRangeBlackY[0].length();
                    }
                    else
                    {
                        var delta = Math.Abs(firstWidth - lastRangeBlackY[0].length());
                        if (delta > 3)
                        {
                            tempField.Dispose();
                            break;
                        }
                    }

                    // The box is recolored with a tolerance of 7 before the white margin is added,
                    // so the recognizer sees the padded result.
                    tempField = replaceColorImage(tempField, "#000000", "#FFFFFF", 7);


                    // getBitmapWhiteField disposes the bitmap passed in and returns a new one. The
                    // reassignment is therefore required, and the old reference must not be used
                    // again.
                    tempField = getBitmapWhiteField(ref tempField, 10);

                    string tempTextSymbol = "";
                    try
                    {
                        // If recognition or int.Parse throws, that symbol is logged and skipped,
                        // so later digits shift to lower places. In every case the finally block
                        // disposes the symbol bitmap.
                        tempTextSymbol = ocrSingleSymbol(tempField);
                        int tempSymbol = int.Parse(tempTextSymbol);
                        listOut.Add(tempSymbol);
                    }
                    catch (Exception ex)
                    {
                        LogIfDebugPrint("ocrFromBitmapWildberriesNPOSPlus parse int exception " + tempTextSymbol + " Exception: " + ex.Message);
                    }
                    finally
                    {
                        tempField.Dispose();
                    }
                }


                // Digits are read from the end, with the multiplier growing tenfold per place. For
                // example, [4, 0, 7] gives 7 + 0·10 + 4·100 = 407. Leading zeros are lost, so [0,
                // 5] gives "5", and an empty list gives "0". A multi-digit string returned for one
                // symbol is added whole at its place.
                int mul = 1;
                int outInt = 0;
                for (int i = listOut.Count - 1; i >= 0; i--)
                {
                    outInt += listOut[i] * mul;
                    mul *= 10;
                }

                // ranges still holds at least one element here, because the empty case returned
                // earlier and trimming removes only ranges after the widest gap.
                LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus width {ranges[0].x.length()} height {ranges[0].y.length()}");
                return outInt.ToString();
            }
            else
            {

                // The parameter is overwritten, so the crop measurement and the recolor below both
                // use this second color, not the caller's.
                color = "#f9fafb";
                ranges = getRangeNew(bitmap, ColorTranslator.FromHtml(color), false);

                var tempRange = new List<RangeStruct>();
                for (int i = 0; i < ranges.Count; i++)
                {
                    if ((ranges[i].x.length() > 5) && (ranges[i].y.length() > 5))
                        tempRange.Add(ranges[i]);
                }
                ranges.Clear();
                ranges = tempRange;

                LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus get range complete, count {ranges.Count}");
                if (ranges.Count == 0)
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus not range");
                    return "";
                }

                if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus null range");
                    return "";
                }

                // This branch keeps the first five boxes as found. Unlike the first branch, it
                // does not trim at the widest gap or expand the ranges by 1.
                if (ranges.Count > 5)
                    ranges = ranges.GetRange(0, 5);

                // выходной массив
                List<int> listOut = new List<int>();

                // список ранжов без фона
                int firstWidth = 0;
                foreach (var obj in ranges)
                {
                    Bitmap tempField = null;
                    int padding = 4;


                    int _x = obj.x.StartIndex;
                    if (_x - padding > 0)
                        _x -= padding;

                    int _width = obj.x.length();
                    if (_width + (padding * 2) <= bitmap.Width)
                        _width += (padding * 2);
                    if (_x + _width > bitmap.Width)
                        _width = bitmap.Width - _x;

                    tempField = bitmap.Clone(
                        new Rectangle(_x, obj.y.StartIndex, _width, obj.y.length()),
                        bitmap.PixelFormat);

                    var lastRangeBlackY = getListRangeYColorNew(ref tempField, ColorTranslator.FromHtml(color), 1.0);

                    var tempCnt = lastRangeBlackY.Count();
                    if (tempCnt == 0)
                    {
                        tempField.Dispose();
                        continue;
                    }

                    if (firstWidth == 0)
                    {
                        firstWidth = lastRangeBlackY[0].length();
                    }
                    else
                    {
                        var delta = Math.Abs(firstWidth - lastRangeBlackY[0].length());
                        if (delta > 3)
                        {
                            tempField.Dispose();
                            break;
                        }
                    }

                    // Unlike the first branch, this recolors the background color itself
                    // (tolerance 7) with replaceColorImageTarget, instead of calling
                    // replaceColorImage.
                    tempField = replaceColorImageTarget(tempField, color, "#000000", 7);


                    tempField = getBitmapWhiteField(ref tempField, 10);

                    string tempTextSymbol = "";
                    try
                    {
                        tempTextSymbol = ocrSingleSymbol(tempField);
                        int tempSymbol = int.Parse(tempTextSymbol);
                        listOut.Add(tempSymbol);
                    }
                    catch (Exception ex)
                    {
                        LogIfDebugPrint("ocrFromBitmapWildberriesNPOSPlus parse int exception " + tempTextSymbol + " Exception: " + ex.Message);
                    }
                    finally
                    {
                        tempField.Dispose();
                    }
                }


                int mul = 1;
                int outInt = 0;
                for (int i = listOut.Count - 1; i >= 0; i--)
                {
                    outInt += listOut[i] * mul;
                    mul *= 10;
                }

                LogIfDebugPrint($"ocrFromBitmapWildberriesNPOSPlus width {ranges[0].x.length()} height {ranges[0].y.length()}");
                return outInt.ToString();
            }
        }

        // NPOS32-образное распознавание
        public string ocrFromBitmapWildberriesNPOS(ref Bitmap bitmap, string color)
        {
            // Reads symbol boxes located by getRangeNPOS. The boxes are filtered, cut to five and
            // trimmed at the widest gap, as in the first branch of
            // ocrFromBitmapWildberriesNPOSPlus. There is no height-consistency check and no
            // recolor, so each padded crop goes to the recognizer as is.
            LogIfDebugPrint($"ocrFromBitmapWildberriesNPOS screen width {bitmap.Width} height {bitmap.Height}");
            // The color has no default here, so the caller must always supply it.
            var ranges = getRangeNPOS(bitmap, ColorTranslator.FromHtml(color), false);


            var tempRange = new List<RangeStruct>();
            for (int i = 0; i < ranges.Count; i++)
            {
                if ((ranges[i].x.length() > 5) && (ranges[i].y.length() > 5))
                    tempRange.Add(ranges[i]);
            }
            ranges.Clear();
            ranges = tempRange;


            LogIfDebugPrint($"ocrFromBitmapWildberriesNPOS get range complete, count {ranges.Count}");
            if (ranges.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapWildberriesNPOS not range");
                return "";
            }

            if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
            {
                LogIfDebugPrint($"ocrFromBitmapWildberriesNPOS null range");
                return "";
            }

            // определяем интервалы между квадратиками и делим между квадратиками
            if (ranges.Count > 5)
                ranges = ranges.GetRange(0, 5);

            List<int> intervals = new List<int>();
            int intervalEndPos = ranges.Count;
            for (int i = 1; i < ranges.Count; i++)
            {
                intervals.Add(ranges[i].x.StartIndex - ranges[i - 1].x.EndIndex);
            }

            if (intervals.Count > 2)
            {
                int max = intervals.Max();
                int maxIdx = intervals.IndexOf(max);
                if (ranges.Count > 3)
                    intervalEndPos = maxIdx + 1;
                ranges.RemoveRange(intervalEndPos, ranges.Count - intervalEndPos);

            }

            // выходной массив
            List<int> listOut = new List<int>();

            // уточнение по Х
            for (int i = 0; i < ranges.Count; i++)
            {
                ranges[i].x.expand(1);
                ranges[i].y.expand(1);
            }

            // список ранжов без фона
            foreach (var obj in ranges)
            {
                Bitmap tempField = null;
                int padding = 4;


                int _x = obj.x.StartIndex;
                if (_x - padding > 0)
                    _x -= padding;

                int _width = obj.x.length();
                if (_width + (padding * 2) <= bitmap.Width)
                    _width += (padding * 2);
                if (_x + _width > bitmap.Width)
                    _width = bitmap.Width - _x;

                tempField = bitmap.Clone(
                    new Rectangle(_x, obj.y.StartIndex, _width, obj.y.length()),
                    bitmap.PixelFormat);


                // The crop goes straight to the white margin with no recolor step, unlike the NPOS
                // variant above.
                tempField = getBitmapWhiteField(ref tempField, 10);

                string tempTextSymbol = "";
                try
                {
                    tempTextSymbol = ocrSingleSymbol(tempField);
                    int tempSymbol = int.Parse(tempTextSymbol);
                    listOut.Add(tempSymbol);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("ocrFromBitmapWildberriesNPOS parse int exception " + tempTextSymbol + " Exception: " + ex.Message);
                }
                finally
                {
                    tempField.Dispose();
                }
            }


            int mul = 1;
            int outInt = 0;
            for (int i = listOut.Count - 1; i >= 0; i--)
            {
                outInt += listOut[i] * mul;
                mul *= 10;
            }

            LogIfDebugPrint($"ocrFromBitmapWildberriesNPOS width {ranges[0].x.length()} height {ranges[0].y.length()}");
            return outInt.ToString();
        }

        /// <summary>
        /// Both sides are divided by their greatest common divisor. For example, 1920 × 1080 has a
        /// GCD of 120, which gives "16:9". If both inputs are 0, GCD returns 0 and the integer
        /// division throws DivideByZeroException.
        /// </summary>
        private static string CalculateAspectRatio(int width, int height)
        {
            // Найти наибольший общий делитель (НОД)
            int gcd = GCD(width, height);

            // Рассчитать соотношение сторон
            int widthRatio = width / gcd;
            int heightRatio = height / gcd;

            // Возврат строки формата "16:9"
            return $"{widthRatio}:{heightRatio}";
        }

        private static int GCD(int a, int b)
        {
            // Euclid's algorithm replaces (a, b) with (b, a mod b) until b is 0. For example,
            // (1920, 1080) → (1080, 840) → (840, 240) → (240, 120) → (120, 0), which returns 120.
            // If b is 0 from the start, a is returned unchanged.
            while (b != 0)
            {
                int temp = b;
                b = a % b;
                a = temp;
            }
            return a;
        }

        // Wildberries десктоп (синие циферки на белом)
        public string ocrFromBitmapWildberriesDesktop(ref Bitmap bitmap, string color = "#EFF1F4")
        {
            // Locates one field, checks that its width is plausible for the screen width or for a
            // fixed correction width, then splits it into symbol ranges. Each symbol is recognized
            // separately. Any check that fails disposes the field and returns "".
            LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop screen width {bitmap.Width} height {bitmap.Height}");
            var ranges = getRangeWBDesktop(bitmap, ColorTranslator.FromHtml(color), true);

            var tempRange = new List<RangeStruct>();
            for (int i = 0; i < ranges.Count; i++)
            {
                if ((ranges[i].x.length() > 5) && (ranges[i].y.length() > 5))
                    tempRange.Add(ranges[i]);
            }
            ranges.Clear();
            ranges = tempRange;


            LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop get range complete, count {ranges.Count}");
            if (ranges.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop not range");
                return "";
            }

            if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
            {
                LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop null range");
                return "";
            }

            // Only the first filtered range is cropped, with no padding, and all later work
            // happens inside this field.
            var tempField = bitmap.Clone(
                new Rectangle(ranges[0].x.StartIndex,
                ranges[0].y.StartIndex,
                ranges[0].x.length(),
                ranges[0].y.length()),
                bitmap.PixelFormat);

            int defSizeFieldMin = 0;
            int defSizeFieldMax = 0;
            double coeff = 0.5;
            // deleteThreshold is the white margin in pixels later given to getBitmapWhiteField. It
            // is 15 on a 2560-wide screen and 10 otherwise.
            int deleteThreshold = 10;

            if(bitmap.Width == 2560)
                deleteThreshold = 15;
            
            // A WBDesktopCorrection of -1 means no fixed width was set, so width bounds are
            // derived from the screen width instead.
            if (WBDesktopCorrection == -1)
            {
                switch (bitmap.Width)
                {
                    // Bounds are fractions of the screen width, truncated to int. For example,
                    // 1920 gives min 441 and max 576, 1366 gives min 286 and max 409, and 1280
                    // gives min 230 and max 384, with coeff lowered to 0.4.
                    case 1980:
                        defSizeFieldMin = (int)(bitmap.Width * 0.26);
                        defSizeFieldMax = (int)(bitmap.Width * 0.30);
                        break;
                    case 1920:
                        defSizeFieldMin = (int)(bitmap.Width * 0.23);
                        defSizeFieldMax = (int)(bitmap.Width * 0.30);
                        break;
                    case 1366:
                        defSizeFieldMin = (int)(bitmap.Width * 0.21);
                        defSizeFieldMax = (int)(bitmap.Width * 0.30);
                        break;
                    case 1280:
                        coeff = 0.4;
                        defSizeFieldMin = (int)(bitmap.Width * 0.18);
                        defSizeFieldMax = (int)(bitmap.Width * 0.30);
                        break;
                    default:
                        defSizeFieldMin = (int)(bitmap.Width * 0.18);
                        defSizeFieldMax = (int)(bitmap.Width * 0.30);
                        break;
                }

                LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop field data. WidthScreen {bitmap.Width}, Minimal {defSizeFieldMin}, maximum {defSizeFieldMax} Current {tempField.Width}");


                // A field narrower than the minimum or wider than the maximum is rejected before
                // any symbol splitting.
                if (tempField.Width < defSizeFieldMin)
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop minimal field requred. WidthScreen {bitmap.Width}, Minimal {defSizeFieldMin}, Current {tempField.Width}");
                    tempField.Dispose();
                    return "";
                }
                if (tempField.Width > defSizeFieldMax)
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop maximum field overhead. WidthScreen {bitmap.Width}, Minimal {defSizeFieldMax}, Current {tempField.Width}");
                    tempField.Dispose();
                    return "";
                }
            }
            else
            {
                LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop WBDesktopCorrection field data. WBDesktopCorrection {WBDesktopCorrection} WidthScreen {bitmap.Width}, Minimal {defSizeFieldMin}, maximum {defSizeFieldMax} Current {tempField.Width}");

                // With a correction set, the field must lie within 3 px of it. For example, with a
                // correction of 400, widths 397 to 403 pass. The min and max logged in this branch
                // remain 0.
                if (Math.Abs(tempField.Width - WBDesktopCorrection) > 3)
                {
                    LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop field width not equal correction. WidthScreen {bitmap.Width}, Correction {WBDesktopCorrection}, Current {tempField.Width}");
                    tempField.Dispose();
                    return "";
                }
            }


            // coeff, 0.5 or 0.4 at a 1280 screen width, is handed to the threshold range search
            // together with the fixed color.
            var rangeTresh = getRangeWBDesktopTresh(tempField, ColorTranslator.FromHtml("#4A4A59"), false, coeff);

            var tempTempRange = new List<RangeStruct>();
            for (int i = 0; i < rangeTresh.Count; i++)
            {
                if ((rangeTresh[i].x.length() > 5) && (rangeTresh[i].y.length() > 5))
                    tempTempRange.Add(rangeTresh[i]);
            }
            rangeTresh = tempTempRange;

            if (rangeTresh.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapWildberriesDesktop range field null");
                tempField.Dispose();
                return "";
            }

            List<int> listOut = new List<int>();

            foreach (var obj in rangeTresh)
            {
                // tempField was cloned from bitmap with bitmap.PixelFormat, so passing that format
                // keeps each symbol crop in the same format as the field.
                var tempField2 = tempField.Clone(
                    new Rectangle(obj.x.StartIndex,
                    obj.y.StartIndex,
                    obj.x.length(),
                    obj.y.length()),
                    bitmap.PixelFormat);

                // This recolor uses a wider tolerance of 18 than the readers above, and it runs
                // before the deleteThreshold margin is added.
                tempField2 = replaceColorImage(tempField2, "#EFF1F4", "#FFFFFF", 18);


                tempField2 = getBitmapWhiteField(ref tempField2, deleteThreshold);

                string tempTextSymbol = "";
                try
                {
                    tempTextSymbol = ocrSingleSymbol(tempField2);
                    int tempSymbol = int.Parse(tempTextSymbol);
                    listOut.Add(tempSymbol);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("ocrFromBitmapWildberriesDesktop parse int exception " + tempTextSymbol + " Exception: " + ex.Message);
                }
                finally
                {
                    tempField2.Dispose();
                }
            }


            int mul = 1;
            int outInt = 0;
            for (int i = listOut.Count - 1; i >= 0; i--)
            {
                outInt += listOut[i] * mul;
                mul *= 10;
            }

            tempField.Dispose();
            // The final text goes through Log, not LogIfDebugPrint, so this result is recorded
            // whatever the debug setting.
            Log($"ocrFromBitmapWildberriesDesktop text: " + outInt.ToString());
            return outInt.ToString();
        }

        // Wildberies (фиолетовые циферки на малиновом)
        public string ocrFromBitmapWildberries(ref Bitmap bitmap, string color = "#F9E7F5")
        {
            // Finds one field, cuts off its top 15%, and runs prepare, crop and filter steps on
            // it. It then splits the field into black symbol ranges and recognizes each one with
            // ocrLast.
            LogIfDebugPrint($"ocrFromBitmapWildberries screen width {bitmap.Width} height {bitmap.Height}");
            // Only the first range returned is used, and it is not size-filtered the way the NPOS
            // readers filter theirs.
            var ranges = getRangeWildberriesHalfScreen(bitmap, ColorTranslator.FromHtml(color), true);

            if (ranges.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapWildberries not range");
                return "";
            }

            if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
            {
                LogIfDebugPrint($"ocrFromBitmapWildberries null range");
                return "";
            }

            LogIfDebugPrint($"ocrFromBitmapWildberries width {ranges[0].x.length()} height {ranges[0].y.length()}");
            // сформируем исходник без фона
            Bitmap tempField = bitmap.Clone(
                new Rectangle(ranges[0].x.StartIndex,
                ranges[0].y.StartIndex,
                ranges[0].x.length(),
                ranges[0].y.length()),
                bitmap.PixelFormat);

            // удаляем пояс сверху
            int heightField = ranges[0].y.length();
            // Convert.ToInt32 rounds. For example, a field 80 high loses its top 12 rows and keeps
            // 68.
            heightField = Convert.ToInt32(heightField * 0.15);
            // исходное поле освобождается после обрезки
            using (Bitmap fullField = tempField)
            tempField = tempField.Clone(
                new Rectangle(0,
                heightField,
                tempField.Width,
                tempField.Height - heightField),
                tempField.PixelFormat);




            // The order matters: prepareImage, then cropImage to the given color, then filterImage
            // in place. getRangeSymbol then searches the filtered bitmap for black, so it relies
            // on all three steps having run.
            tempField = prepareImage(tempField);

            tempField = cropImage(tempField, "#CB11AB");

            filterImage(ref tempField);

            // If no black symbol range is found, the field is disposed and "" is returned.
            var rangesInner = getRangeSymbol(tempField, ColorTranslator.FromHtml("#000000"), false);


            LogIfDebugPrint($"ocrFromBitmapWildberries after getRangeSymbol {rangesInner.Count}");
            if (rangesInner.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapWildberries 0 symbol detected");
                tempField.Dispose();
                return "";
            }

            // выходной массив
            List<int> listOut = new List<int>();

            // список ранжов в каждом из массивов
            foreach (var obj in rangesInner)
            {
                // Starts one column to the left of the symbol and widens it by one, so the left
                // stroke is not clipped. A symbol at column 0 starts at column 0.
                var tempField2 = tempField.Clone(
                    new Rectangle(Math.Max(obj.x.StartIndex - 1, 0),
                    obj.y.StartIndex,
                    obj.x.length() + 1,
                    obj.y.length()),
                    tempField.PixelFormat);



                // The white margin is fixed at 10 here, and the crop passed in is disposed by
                // getBitmapWhiteField.
                tempField2 = getBitmapWhiteField(ref tempField2, 10);

                string tempTextSymbol = "";
                try
                {
                    // This reader uses ocrLast, whereas the NPOS and desktop readers call
                    // ocrSingleSymbol.
                    tempTextSymbol = ocrLast(tempField2);
                    int tempSymbol = int.Parse(tempTextSymbol);
                    listOut.Add(tempSymbol);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("ocrFromBitmapWildberries parse int exception " + tempTextSymbol + " Exception: " + ex.Message);
                }
                finally
                {
                    tempField2.Dispose();
                }
            }


            int mul = 1;
            int outInt = 0;
            for (int i = listOut.Count - 1; i >= 0; i--)
            {
                outInt += listOut[i] * mul;
                mul *= 10;
            }

            tempField.Dispose();
            LogIfDebugPrint($"ocrFromBitmapWildberries text: " + outInt.ToString());

            return outInt.ToString();
        }

        // Яндекс партнер (белые циферки на зеленом)
        public string ocrFromBitmapYMPartner(ref Bitmap bitmap, string color = "#209a6c", bool test = false)
        {
            // listDebugBitmap is emptied on each call. In test mode it then receives every padded
            // symbol bitmap from this run.
            listDebugBitmap.Clear();
            LogIfDebugPrint($"ocrFromBitmapYM screen width {bitmap.Width} height {bitmap.Height}");
            // The extra numeric arguments are passed through to getRangeNew unchanged. Only the
            // first returned range is used.
            var ranges = getRangeNew(bitmap, ColorTranslator.FromHtml(color), true, 7, 0.1, 0.4, 0.8, 1.0);

            if (ranges.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapYM not range");
                return "";
            }

            if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
            {
                LogIfDebugPrint($"ocrFromBitmapYM null range");
                return "";
            }

            LogIfDebugPrint($"ocrFromBitmapYM width {ranges[0].x.length()} height {ranges[0].y.length()}");
            Bitmap tempField = null;

            try
            {
                // If the clone throws, for example for a rectangle outside the bitmap, the method
                // logs the error and returns "".
                tempField = bitmap.Clone(
                    new Rectangle(
                        ranges[0].x.StartIndex,
                        ranges[0].y.StartIndex,
                        ranges[0].x.length(),
                        ranges[0].y.length()),
                        bitmap.PixelFormat);
            }
            catch (Exception ex)
            {
                LogIfDebugPrint("ocrFromBitmapYM Clone tempField exception: " + ex.Message);
                return "";
            }

            // Symbol columns come from getRangeSymbol on white. The vertical band comes from the
            // first range returned by getListRangeYColor just below. Either list being empty ends
            // the call with "".
            var tempRange = getRangeSymbol(tempField, ColorTranslator.FromHtml("#FFFFFF"), false);
            LogIfDebugPrint("Найдено символов: " + tempRange.Count.ToString());

            var lastRangeBlackY = getListRangeYColor(ref tempField, ColorTranslator.FromHtml("#FFFFFF"), 7.0, 5, 0);
            if (lastRangeBlackY.Count() == 0)
            {
                LogIfDebugPrint("ocrFromBitmapYM Выход за отсутствием символов");
                tempField.Dispose();
                return "";
            }

            if (tempRange.Count == 0)
            {
                LogIfDebugPrint("ocrFromBitmapYM Выход за отсутствием символов");
                tempField.Dispose();
                return "";
            }

            List<int> listOuts = new List<int>();
            int cntOuts = 0;
            foreach (var obj in tempRange)
            {
                LogIfDebugPrint($"Символ {cntOuts} range " + obj.ToString());
                cntOuts++;

                Bitmap tempSymbol = null;

                try
                {
                    // Every symbol is cropped to the same vertical band, taken from the first
                    // range in lastRangeBlackY, and to its own columns plus one extra column on
                    // the left, clamped at 0.
                    tempSymbol = tempField.Clone(
                        new Rectangle(Math.Max(obj.x.StartIndex - 1, 0),
                        lastRangeBlackY[0].StartIndex,
                        obj.x.length() + 1,
                        lastRangeBlackY[0].length()),
                        tempField.PixelFormat);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("tempSymbol clone exception: " + ex.Message);
                    tempField.Dispose();
                    return "";
                }

                // White is recolored to the fixed color with 7 as the last argument before the
                // margin is added.
                tempSymbol = replaceColor(tempSymbol, "#FFFFFF", "#209a6c", 7);


                try
                {
                    tempSymbol = getBitmapWhiteField(ref tempSymbol, 10);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("getBitmapWhiteField exception: " + ex.Message);
                    tempSymbol?.Dispose();
                    tempField.Dispose();
                    return "";
                }

                // In test mode the bitmap is kept in listDebugBitmap and not disposed, so the list
                // owns it from then on. Otherwise it is disposed right after recognition.
                if (test)
                    listDebugBitmap.Add(tempSymbol);

                string outTextSymbol = ocrLast(tempSymbol);
                if (!test)
                    tempSymbol.Dispose();
                LogIfDebugPrint($"Обработка символа {cntOuts}, распознано: {outTextSymbol}");
                try
                {
                    int outSymbol = int.Parse(outTextSymbol);
                    listOuts.Add(outSymbol);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint($"Преобразование в int символа {cntOuts}, exception: {ex.Message}");
                }
            }

            int mul = 1;
            int outInt = 0;
            for (int i = listOuts.Count - 1; i >= 0; i--)
            {
                outInt += listOuts[i] * mul;
                mul *= 10;
            }

            tempField.Dispose();
            LogIfDebugPrint("ocrFromBitmapYM text: " + outInt.ToString());

            return outInt.ToString();
        }


        // Яндекс (белые циферки на линии)
        public string ocrFromBitmapYM(ref Bitmap bitmap, string color, bool test = false)
        {
            // Locates a field and finds an anchor line next to it. It builds a region from the
            // anchor to the field's start, shifted up into the field's height, then crops it to
            // white. After filtering, it splits the region into black symbols and recognizes each
            // one with ocrLast.
            listDebugBitmap.Clear();
            LogIfDebugPrint($"ocrFromBitmapYM screen width {bitmap.Width} height {bitmap.Height}");
            var ranges = getRange(bitmap, ColorTranslator.FromHtml(color), true);

            if (ranges.Count == 0)
            {
                LogIfDebugPrint($"ocrFromBitmapYM not range");
                return "";
            }

            if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
            {
                LogIfDebugPrint($"ocrFromBitmapYM null range");
                return "";
            }

            LogIfDebugPrint($"ocrFromBitmapYM width {ranges[0].x.length()} height {ranges[0].y.length()}");

            // Пробуем обнаружить первый якорь
            int findField = findLineBegin(bitmap, ColorTranslator.FromHtml("#E8E8E8"), ranges[0].x.StartIndex, ranges[0].y.EndIndex);
            // findLineBegin returns -1 when no anchor is found from the first range's start column
            // and bottom row, and the reader then stops with "".
            if (findField == -1)
            {
                LogIfDebugPrint("ocrFromBitmapYM Не обнаружен якорь №1");
                return "";
            }

            // The region starts one column past the anchor column, so the anchor itself stays out
            // of the crop.
            findField = findField + 1;

            // The region starts 30% of the range height above the range's bottom edge. For
            // example, a range with a bottom of 240 and a length of 40 gives shiftByY = 240 - 12 =
            // 228, so the region spans 228 to 268.
            int shiftByY = ranges[0].y.EndIndex - (int)(ranges[0].y.length() * 0.3);
            RangeStruct tempField = new RangeStruct(new Range(findField, ranges[0].x.StartIndex),
            new Range(shiftByY, shiftByY + ranges[0].y.length()));


            Bitmap tempFieldClone = null;
            try
            {
                tempFieldClone = bitmap.Clone(
                    new Rectangle(
                        tempField.x.StartIndex,
                        tempField.y.StartIndex,
                        tempField.x.length(),
                        tempField.y.length()),
                        bitmap.PixelFormat);
            }
            catch (Exception ex)
            {
                LogIfDebugPrint("ocrFromBitmapYM Clone tempField exception: " + ex.Message);
                return "";
            }


            try
            {
                // cropImageOnly to white and then filterImage run in this order, and the black
                // symbol search below depends on both. If either throws, the method returns "".
                tempFieldClone = cropImageOnly(tempFieldClone, "#FFFFFF");
            }
            catch (Exception ex)
            {
                LogIfDebugPrint("ocrFromBitmapYM cropImageOnly exception: " + ex.Message);
                return "";
            }

            try
            {
                filterImage(ref tempFieldClone);
            }
            catch (Exception ex)
            {
                LogIfDebugPrint("ocrFromBitmapYM filterImage exception: " + ex.Message);
                return "";
            }

            var tempRange = getRangeSymbol(tempFieldClone, ColorTranslator.FromHtml("#000000"), false);
            LogIfDebugPrint("Найдено символов: " + tempRange.Count.ToString());

            if (tempRange.Count == 0)
            {
                LogIfDebugPrint("ocrFromBitmapYM Выход за отсутствием символов");
                tempFieldClone.Dispose();
                return "";
            }

            List<int> listOuts = new List<int>();
            int cntOuts = 0;
            foreach (var obj in tempRange)
            {
                LogIfDebugPrint($"Символ {cntOuts} range " + obj.ToString());
                cntOuts++;

                Bitmap tempSymbol = null;

                try
                {
                    // Each symbol keeps its own vertical range here, unlike the partner reader,
                    // which uses one shared band for all symbols.
                    tempSymbol = tempFieldClone.Clone(
                        new Rectangle(Math.Max(obj.x.StartIndex - 1, 0),
                        obj.y.StartIndex,
                        obj.x.length() + 1,
                        obj.y.length()),
                        tempFieldClone.PixelFormat);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("tempSymbol clone exception: " + ex.Message);
                    tempFieldClone.Dispose();
                    return "";
                }


                try
                {
                    tempSymbol = getBitmapWhiteField(ref tempSymbol, 10);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint("getBitmapWhiteField exception: " + ex.Message);
                    tempSymbol?.Dispose();
                    tempFieldClone.Dispose();
                    return "";
                }

                if (test)
                    listDebugBitmap.Add(tempSymbol);

                // Parse failures are logged per symbol and skipped, so the remaining digits close
                // up and shift to lower decimal places.
                string outTextSymbol = ocrLast(tempSymbol);
                if (!test)
                    tempSymbol.Dispose();
                LogIfDebugPrint($"Обработка символа {cntOuts}, распознано: {outTextSymbol}");
                try
                {
                    int outSymbol = int.Parse(outTextSymbol);
                    listOuts.Add(outSymbol);
                }
                catch (Exception ex)
                {
                    LogIfDebugPrint($"Преобразование в int символа {cntOuts}, exception: {ex.Message}");
                }
            }

            int mul = 1;
            int outInt = 0;
            for (int i = listOuts.Count - 1; i >= 0; i--)
            {
                outInt += listOuts[i] * mul;
                mul *= 10;
            }

            tempFieldClone.Dispose();
            LogIfDebugPrint("ocrFromBitmapYM text: " + outInt.ToString());

            return outInt.ToString();
        }

        /// <summary>
        /// Добавление свободного поля
        /// </summary>
        private Bitmap getBitmapWhiteField(ref Bitmap srcBitmap, int margin = 10)
        {
            // расширяем поле на margin с каждой стороны для расшифровки
            Bitmap dstBitmap = new Bitmap(
                       srcBitmap.Width + (margin * 2),
                       srcBitmap.Height + (margin * 2));

            // The new bitmap is margin larger on every side. For example, a 20 × 30 source with a
            // margin of 10 becomes 40 × 50, with the source drawn at (10, 10) on a white fill.
            using (Graphics gfx = Graphics.FromImage(dstBitmap))
            {
                // закрашиваем белым
                gfx.Clear(System.Drawing.Color.White);

                // рисуем в серидину
                gfx.DrawImage(srcBitmap, margin, margin);
            }

            // освобождаем оригинал
            srcBitmap.Dispose();

            // The source has already been disposed. Callers must reassign their variable to this
            // return value, because the ref parameter itself is not updated.
            return dstBitmap;
        }

        /// <summary>
        /// The field is set before previewImage runs, so the preview is redrawn with the new value.
        /// The value is then saved under the "leftMarginCode" key.
        /// </summary>
        private void NumericCorrectGorisontal_auto_ValueChanged(object sender, EventArgs e)
        {
            this.leftMarginCode = numericCorrectGorisontal_auto.Value;
            this.previewImage(this.textTicketLast);
            this.saveSettings("leftMarginCode", this.leftMarginCode.ToString());
        }

        /// <summary>
        /// The field is set before previewImage runs so the preview uses it, and the value is then
        /// saved under "topMarginCode".
        /// </summary>
        private void NumericCorrectVertical_auto_ValueChanged(object sender, EventArgs e)
        {
            this.topMarginCode = numericCorrectVertical_auto.Value;
            this.previewImage(this.textTicketLast);
            this.saveSettings("topMarginCode", this.topMarginCode.ToString());
        }

        /// <summary>
        /// The barcode preview is regenerated after the field changes, and the value is saved under
        /// "leftMarginBarCode".
        /// </summary>
        private void NumericCorrectGorisontal_shtrih_ValueChanged(object sender, EventArgs e)
        {
            this.leftMarginBarCode = numericCorrectGorisontal_shtrih.Value;
            this.regenerateBarCodePreview();
            saveSettings("leftMarginBarCode", this.leftMarginBarCode.ToString());
        }

        /// <summary>
        /// The barcode preview is regenerated after the field changes, and the value is saved under
        /// "topMarginBarCode".
        /// </summary>
        private void NumericCorrectVertical_shtrih_ValueChanged(object sender, EventArgs e)
        {
            this.topMarginBarCode = numericCorrectVertical_shtrih.Value;
            this.regenerateBarCodePreview();
            saveSettings("topMarginBarCode", this.topMarginBarCode.ToString());
        }

        // перетаскивание окна за верхние 5% его высоты
        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag zone scales with the window. For example, a window 600 high can be dragged
            // by its top 30 px. WPF's DragMove requires the left button to be down, which this
            // handler's event guarantees.
            double headerHeight = this.Height * 0.05;
            var pos = e.GetPosition(this);
            if (pos.Y <= headerHeight)
                this.DragMove();
        }
    }
}
