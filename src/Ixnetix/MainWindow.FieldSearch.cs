/*
 * Finds rectangles of a target colour in a screenshot and returns them as RangeStruct pairs of a
 * column span and a row span. Most methods scan the locked 24bpp pixel data directly. They count,
 * per column and per row, the pixels whose B, G and R bytes each fall within a tolerance of the
 * target. They then turn those counts into runs of consecutive indices that reach a minimum count,
 * and choose runs longer than 30. The variants differ in the part of the image they count, the
 * tolerance and how runs are chosen. The two Tresh methods hand the scanning to
 * getListRangeYColor, getListRangeYColorNegative and getListRangeXColor, and filterImage turns a
 * bitmap into black and white around one fixed colour.
 */
namespace Ixnetix
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Получение квадрата поля на Рабочем столе которое состоит из белых пикселей
        /// Проверялка цвета: https://htmlcolors.com/color-picker
        /// </summary>
        private unsafe System.Collections.Generic.List<RangeStruct> getRangeWBDesktop(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true)
        {
            // Works in two passes over the same locked pixels. The first counts matching pixels
            // per column, limited to the left half and to rows from contourContainer down to
            // mid-height. It then picks the longest column run above 30. The second counts
            // matching pixels per row, only inside that column run. Row runs are built after
            // unlocking. The first row run longer than 30 is paired with the chosen column run, or
            // every column run is paired with it when needOnly is false.
            LogIfDebugPrint(string.Format("getRange start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            int width = bitmap.Width;
            int height = bitmap.Height;
            //Определяем где граница контейнера приложения
            int contourContainer = getFirstColorFromCenter(ref bitmap, System.Drawing.ColorTranslator.FromHtml("#FFFFFF"), 0.2, 0.22);
            // Locking as Format24bppRgb gives 3 bytes per pixel in B, G, R order, which the
            // pointer reads below rely on. The bitmap stays locked for both passes until the
            // finally block.
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // xPixelCountArray is filled only by the first pass and yPixelCountArray only by the
            // second. Each index holds how many matching pixels that column or row has inside the
            // counted region.
            int[] xPixelCountArray = new int[bitmap.Width];
            int[] yPixelCountArray = new int[bitmap.Height];
            System.Collections.Generic.List<Range> xPixelRange = new System.Collections.Generic.List<Range>();
            // Stays (0,0) when no column run is longer than 30. The second pass is then bounded to
            // the indices of that range, so it counts at most one pixel per row, which can never
            // reach 7.
            Range maxLength = new Range(0, 0);
            //Минимальное колличество подряд идущих пикселей
            double minimalFieldMod = 7;

            // fX1 and fX2 hold the start and end of the open run, and -1 means no run is open.
            // Both are reset and reused for the row runs after unlocking.
            int fX1 = -1, fX2 = -1;
            // The column and row limits are inclusive: for 1920x1080 the counted area is x 0..960
            // and y startCenter..540. If startCenter is above 540 no pixel can match, and both
            // count arrays stay zero.
            int endCenter = (int)(bitmap.Width * 0.5);
            int startCenter = contourContainer;
            int endCenterH = (int)(bitmap.Height * 0.5);
            System.IntPtr Scan0 = bitmapData.Scan0;

            LogIfDebugPrint("getRange start unsafe");

            // p walks pixel by pixel, while tp keeps the start of the current row, so each row can
            // begin at its stride offset.
            byte* p = (byte*)Scan0.ToPointer();
            byte* tp = p;

            System.Drawing.Color baseColor = color;

            // The target bytes are copied out once so that the inner loop compares plain bytes and
            // not Color properties.
            byte baseColorG = baseColor.G;
            byte baseColorB = baseColor.B;
            byte baseColorR = baseColor.R;
            try
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        byte b = *(p++);//blue  
                        byte g = *(p++);//green  
                        byte r = *(p++);//red 
                        // Each channel must differ from the target by strictly less than the
                        // fixedBetweenValue field. With a value of 5, differences 0 to 4 match and
                        // 5 does not. Pixels outside the left half or the row band are read but
                        // not counted.
                        if (x <= endCenter && y >= startCenter && y <= endCenterH && System.Math.Abs(r - baseColorR) < fixedBetweenValue && System.Math.Abs(baseColorB - b) < fixedBetweenValue && System.Math.Abs(baseColorG - g) < fixedBetweenValue)
                        {
                            xPixelCountArray[x]++;
                        }
                    }
                    // Rows are padded to Stride bytes, so the next row starts at tp + Stride and
                    // not where p stopped. Example: a width of 101 gives 303 pixel bytes and a
                    // Stride of 304.
                    tp += bitmapData.Stride;
                    p = tp;
                }

                #region Вычисляем координаты цветных объектов по оси X
                // A column joins a run when its count is at least 7, and the first column below 7
                // closes the run. Example: counts 0,8,9,7,2,10 give runs (1,3) and (5,5).
                for (int x = 0; x < xPixelCountArray.Length; x++)
                {
                    if (xPixelCountArray[x] >= minimalFieldMod)
                    {
                        if (fX1 == -1)
                        {
                            fX1 = x;
                        }
                        fX2 = x;
                    }
                    else if (fX1 != -1)
                    {
                        xPixelRange.Add(new Range(fX1, fX2));
                        fX1 = -1;
                        fX2 = -1;
                    }
                }
                // Closes a run that reaches the last column, which the else branch above never
                // sees.
                if (fX1 != -1)
                {
                    xPixelRange.Add(new Range(fX1, fX2));
                }
                #endregion

                //Определяем самую длинную из искомых строк, которая состоит из белых квадратов
                int maxLengthR = 0;
                // Keeps the longest run with length() above 30. The strict comparison keeps the
                // earlier run when two are equally long.
                foreach (Range range in xPixelRange)
                {
                    if (range.length() > 30 && maxLengthR < range.length())
                    {
                        maxLength = range;
                        maxLengthR = range.length();
                    }
                }
                //Сканируем пиксели по оси Y в пределах найденной полосы
                p = (byte*)Scan0.ToPointer();
                tp = p;

                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        byte b = *(p++);//blue  
                        byte g = *(p++);//green  
                        byte r = *(p++);//red 
                        // Counts rows inside the chosen column span and the same row band with the
                        // same tolerance. Rows outside the band stay at zero and can never start a
                        // run.
                        if (x >= maxLength.StartIndex && x <= maxLength.EndIndex && y >= startCenter && y <= endCenterH && System.Math.Abs(r - baseColorR) < fixedBetweenValue && System.Math.Abs(baseColorB - b) < fixedBetweenValue && System.Math.Abs(baseColorG - g) < fixedBetweenValue)
                        {
                            yPixelCountArray[y]++;
                        }
                    }
                    tp += bitmapData.Stride;
                    p = tp;
                }
            }
            finally
            {
                // Runs even when a pass throws. The pixel passes have no catch, so their
                // exceptions reach the caller after the unlock.
                bitmap.UnlockBits(bitmapData);
            }
            LogIfDebugPrint("getRange unlock unsafe bits");

            try
            {
                #region Вычисляем координаты цветных объектов по оси Y
                // Builds row runs with the same 7-pixel minimum and end-of-array closing as the
                // column runs.
                System.Collections.Generic.List<Range> yPixelRange = new System.Collections.Generic.List<Range>();
                fX1 = -1;
                fX2 = -1;
                for (int y = 0; y < yPixelCountArray.Length; y++)
                {
                    if (yPixelCountArray[y] >= minimalFieldMod)
                    {
                        if (fX1 == -1)
                        {
                            fX1 = y;
                        }
                        fX2 = y;
                    }
                    else if (fX1 != -1)
                    {
                        yPixelRange.Add(new Range(fX1, fX2));
                        fX1 = -1;
                        fX2 = -1;
                    }
                }
                if (fX1 != -1)
                {
                    yPixelRange.Add(new Range(fX1, fX2));
                }
                #endregion

                Range maxHeight = new Range(0, 0);
                int maxHeightR = 0;
                // Because of the break, this takes the first row run from the top that is longer
                // than 30, not the longest one.
                foreach (Range range in yPixelRange)
                {
                    if (range.length() > 30 && maxHeightR < range.length())
                    {
                        maxHeight = range;
                        maxHeightR = range.length();
                        break;
                    }
                }
                // With needOnly, the result is one pair: the longest qualifying column run and the
                // chosen row run, possibly (0,0) for either.
                if (needOnly)
                {
                    LogIfDebugPrint("getRange complete one xr:" + maxLength.ToString() + " yr:" + maxHeight.ToString());
                    return new System.Collections.Generic.List<RangeStruct>()
                {
                    new RangeStruct(maxLength, maxHeight)
                };
                }
                else
                {
                    System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
                    // Every column run is returned, including those of 30 or fewer columns, and
                    // all of them share the same maxHeight.
                    foreach (Range range in xPixelRange)
                    {
                        rangeMultiple.Add(new RangeStruct(range, maxHeight));
                    }
                    LogIfDebugPrint(string.Format("getRange complete miltiple {0}", rangeMultiple.Count));
                    return rangeMultiple;
                }
            }
            catch (System.Exception ex)
            {
                // Only the run analysis is wrapped. An exception here is logged, and the method
                // returns the empty list below.
                LogIfDebugPrint("getRange exception: " + ex.Message);
            }

            // Reached only after an exception in the run analysis, since both branches above
            // return.
            return new System.Collections.Generic.List<RangeStruct>();
        }

        private System.Collections.Generic.List<RangeStruct> getRangeOZONTresh(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true, double minimalFieldMod = 0.5)
        {
            // Finds a row span by colour through getListRangeYColor, then the column spans of the
            // target colour inside that row span. It returns each column span, after expand(1),
            // paired with the row span. It returns an empty list when either lookup finds nothing.
            // needOnly and minimalFieldMod only appear in the log line or not at all.
            LogIfDebugPrint(string.Format("getRangeWBDesktopTresh start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            // Asks for ranges of a fixed colour with threshold 1 and the class-wide tolerance.
            // Whatever ranges come back are treated as row spans below.
            System.Collections.Generic.List<Range> parallelyRangeArray = getListRangeYColor(ref bitmap, color: System.Drawing.ColorTranslator.FromHtml("#0A1B2B"), threshold: 1, fixedBetweenValue: fixedBetweenValue);
            //Если не нашли пересечений по x
            if (parallelyRangeArray.Count == 0)
            {
                return new System.Collections.Generic.List<RangeStruct>();
            }
            //Опеределяем максимальную длину линию
            Range selectedMaxLine = null;
            // Starting from int.MinValue means the first range is taken even when its length() is
            // zero or negative. Later ranges replace it only when strictly longer, so ties keep
            // the earliest.
            int maxLengthXLine = int.MinValue;
            foreach (Range xline in parallelyRangeArray)
            {
                int xlineLength = xline.length();
                if (xlineLength > maxLengthXLine)
                {
                    maxLengthXLine = xlineLength;
                    selectedMaxLine = xline;
                }
            }
            //Определяем границы искомой квадратной фигуры
            System.Collections.Generic.List<Range> xFieldsArray = getListRangeXColor(ref bitmap, color: color, rangeYLimit: selectedMaxLine, threshold: 1, fixedBetweenValue: fixedBetweenValue);
            // getListRangeXColor is limited by rangeYLimit to the chosen row span. No column match
            // gives an empty result, so no pair is built without a column span.
            if (xFieldsArray.Count == 0)
            {
                return new System.Collections.Generic.List<RangeStruct>();
            }
            System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
            for (int i = 0; i < xFieldsArray.Count; i++)
            {
                // Range is a reference type, since it can hold null, so expand(1) acts on the
                // objects in xFieldsArray before each is paired with the unexpanded
                // selectedMaxLine.
                xFieldsArray[i].expand(1);
                rangeMultiple.Add(new RangeStruct(xFieldsArray[i], selectedMaxLine));
            }
            // One RangeStruct per column span, all sharing the same selectedMaxLine instance.
            return rangeMultiple;
        }

        private System.Collections.Generic.List<RangeStruct> getRangeWBDesktopTresh(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true, double minimalFieldMod = 0.5)
        {
            // Same flow as getRangeOZONTresh, but the row span comes from
            // getListRangeYColorNegative with a different fixed colour. The chosen row span is
            // also passed through expand(1) before pairing.
            LogIfDebugPrint(string.Format("getRangeWBDesktopTresh start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            // The Negative helper is given the colour, threshold 1 and the class-wide tolerance.
            // Its ranges are used as row span candidates exactly like the non-negative call in
            // getRangeOZONTresh.
            System.Collections.Generic.List<Range> parallelyRangeArray = getListRangeYColorNegative(ref bitmap, color: System.Drawing.ColorTranslator.FromHtml("#EFF1F4"), threshold: 1, fixedBetweenValue: fixedBetweenValue);
            //Если не нашли пересечений по x
            if (parallelyRangeArray.Count == 0)
            {
                return new System.Collections.Generic.List<RangeStruct>();
            }
            //Опеределяем максимальную длину линию
            Range selectedMaxLine = null;
            // int.MinValue guarantees a choice from a non-empty list, and strict comparison keeps
            // the earliest of equal lengths.
            int maxLengthXLine = int.MinValue;
            foreach (Range xline in parallelyRangeArray)
            {
                int xlineLength = xline.length();
                if (xlineLength > maxLengthXLine)
                {
                    maxLengthXLine = xlineLength;
                    selectedMaxLine = xline;
                }
            }
            //Определяем границы искомой квадратной фигуры
            System.Collections.Generic.List<Range> xFieldsArray = getListRangeXColor(ref bitmap, color: color, rangeYLimit: selectedMaxLine, threshold: 1, fixedBetweenValue: fixedBetweenValue);
            if (xFieldsArray.Count == 0)
            {
                return new System.Collections.Generic.List<RangeStruct>();
            }
            // All column spans are expanded first. The single row span is expanded once afterwards
            // and the same instance goes into every pair. Expanding it inside the pairing loop
            // would apply expand once per column span.
            for (int i = 0; i < xFieldsArray.Count; i++)
            {
                xFieldsArray[i].expand(1);
            }
            selectedMaxLine.expand(1);
            // Holds one pair per column span from getListRangeXColor, in the order that method
            // returned them.
            System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
            for (int i = 0; i < xFieldsArray.Count; i++)
            {
                rangeMultiple.Add(new RangeStruct(xFieldsArray[i], selectedMaxLine));
            }
            return rangeMultiple;
        }
        /// <summary>
        /// Получение квадрата поля в Ozon которое состоит из белых пикселей
        /// Проверялка цвета: https://htmlcolors.com/color-picker
        /// </summary>
        private unsafe System.Collections.Generic.List<RangeStruct> getRangeNPOS(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true)
        {
            // Counts matching pixels per column and per row in a single pass, over the whole width
            // but only rows between 10% and 90% of the height. It then builds runs of at least 7.
            // It pairs the first column run longer than 30 with the first row run longer than 30,
            // or pairs every column run with that row run when needOnly is false.
            LogIfDebugPrint(string.Format("getRange start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            int width = bitmap.Width;
            int height = bitmap.Height;

            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            int[] xPixelCountArray = new int[bitmap.Width];
            int[] yPixelCountArray = new int[bitmap.Height];


            // Both bounds are truncated and inclusive: a height of 1000 counts rows 100..900, and
            // a height of 9 gives 0..8, which is every row.
            int threshold = (int)(height * 0.1);
            int threshold2 = (int)(height * 0.9);


            System.IntPtr Scan0 = bitmapData.Scan0;

            LogIfDebugPrint("getRange start unsafe");

            byte* p = (byte*)Scan0.ToPointer();
            byte* tp = p;

            System.Drawing.Color baseColor = color;

            byte baseColorG = baseColor.G;
            byte baseColorB = baseColor.B;
            byte baseColorR = baseColor.R;
            try
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        byte b = *(p++);//blue  
                        byte g = *(p++);//green  
                        byte r = *(p++);//red 
                        // The tolerance here is the literal 5 and not the fixedBetweenValue field.
                        // A pixel that matches increments both its column and its row in the same
                        // pass.
                        if (y >= threshold && y <= threshold2 && System.Math.Abs(r - baseColorR) < 5 && System.Math.Abs(baseColorB - b) < 5 && System.Math.Abs(baseColorG - g) < 5)
                        {
                            xPixelCountArray[x]++;
                            yPixelCountArray[y]++;
                        }
                    }
                    tp += bitmapData.Stride;
                    p = tp;
                }
            }
            finally
            {
                // Unlocks before the run analysis, so the analysis below works only on the two
                // count arrays.
                bitmap.UnlockBits(bitmapData);
            }
            LogIfDebugPrint("getRange unlock unsafe bits");
            try
            {
                // The minimum count of 7 applies to both axes; int counts are compared against
                // this double directly.
                double minimalFieldMod = 7;
                System.Collections.Generic.List<Range> xPixelRange = new System.Collections.Generic.List<Range>();
                System.Collections.Generic.List<Range> yPixelRange = new System.Collections.Generic.List<Range>();

                #region Вычисляем координаты цветных объектов по оси X
                {
                    int start = -1;
                    int end = -1;
                    // Column runs are built as in getRangeWBDesktop. Example: counts 0,8,9,7,2,10
                    // give (1,3) and (5,5), and a run still open at the last column is added after
                    // the loop.
                    for (int x = 0; x < xPixelCountArray.Length; x++)
                    {
                        if (xPixelCountArray[x] >= minimalFieldMod)
                        {
                            if (start == -1)
                            {
                                start = x;
                            }
                            end = x;
                        }
                        else if (start != -1)
                        {
                            xPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        xPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                #region Вычисляем координаты цветных объектов по оси Y
                {
                    int start = -1;
                    int end = -1;
                    // Row runs use the same rule. Rows outside the 10%..90% band have count 0 and
                    // always break a run.
                    for (int y = 0; y < yPixelCountArray.Length; y++)
                    {
                        if (yPixelCountArray[y] >= minimalFieldMod)
                        {
                            if (start == -1)
                            {
                                start = y;
                            }
                            end = y;
                        }
                        else if (start != -1)
                        {
                            yPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        yPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                Range xMaxLength = new Range(0, 0);
                Range yMaxHeight = new Range(0, 0);

                //Определяем самую длинную из искомых строк, которая состоит из белых квадратов
                // The first column run from the left that is longer than 30 is taken, not the
                // longest.
                foreach (Range xRange in xPixelRange)
                {
                    if (xRange.length() > 30)
                    {
                        xMaxLength = xRange;
                        break;
                    }
                }
                int maxLengthYR = 0;
                // With the break, the first row run longer than 30 is taken. maxLengthYR is 0 at
                // that moment, so its comparison never rejects a run longer than 30.
                foreach (Range yRange in yPixelRange)
                {
                    if (yRange.length() > 30 && maxLengthYR < yRange.length())
                    {
                        yMaxHeight = yRange;
                        maxLengthYR = yRange.length();
                        break;
                    }
                }
                // When no run qualifies on an axis, that side of the returned pair is the (0,0)
                // range set above.
                if (needOnly)
                {
                    LogIfDebugPrint("getRange complete one xr:" + xMaxLength.ToString() + " yr:" + yMaxHeight.ToString());
                    return new System.Collections.Generic.List<RangeStruct>()
                {
                    new RangeStruct(xMaxLength, yMaxHeight)
                };
                }
                else
                {
                    // Every column run, short ones included, is returned with the same yMaxHeight.
                    System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
                    foreach (Range xRange in xPixelRange)
                    {
                        rangeMultiple.Add(new RangeStruct(xRange, yMaxHeight));
                    }
                    LogIfDebugPrint(string.Format("getRange complete miltiple {0}", rangeMultiple.Count));
                    return rangeMultiple;
                }
            }
            catch (System.Exception ex)
            {
                // A failure in run building or selection is logged, and the method returns an
                // empty list rather than throwing.
                LogIfDebugPrint("getRange exception: " + ex.Message);
            }
            return new System.Collections.Generic.List<RangeStruct>();
        }
        /// <summary>
        /// Получение квадрата поля в WB которое состоит из белых пикселей
        /// Проверялка цвета: https://htmlcolors.com/color-picker
        /// </summary>
        private unsafe System.Collections.Generic.List<RangeStruct> getRange(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true)
        {
            // Same counting and selection as getRangeNPOS, but over every pixel of the image, with
            // no band limits and a literal tolerance of 5.
            LogIfDebugPrint(string.Format("getRange start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            int width = bitmap.Width;
            int height = bitmap.Height;
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            int[] xPixelCountArray = new int[bitmap.Width];
            int[] yPixelCountArray = new int[bitmap.Height];



            System.IntPtr Scan0 = bitmapData.Scan0;

            LogIfDebugPrint("getRange start unsafe");

            byte* p = (byte*)Scan0.ToPointer();
            byte* tp = p;

            System.Drawing.Color baseColor = color;

            byte baseColorG = baseColor.G;
            byte baseColorB = baseColor.B;
            byte baseColorR = baseColor.R;
            try
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        byte b = *(p++);//blue  
                        byte g = *(p++);//green  
                        byte r = *(p++);//red 
                        // No position check: every pixel within 4 of the target on all three
                        // channels adds to both its column and its row count.
                        if (System.Math.Abs(r - baseColorR) < 5 && System.Math.Abs(baseColorB - b) < 5 && System.Math.Abs(baseColorG - g) < 5)
                        {
                            xPixelCountArray[x]++;
                            yPixelCountArray[y]++;
                        }
                    }
                    tp += bitmapData.Stride;
                    p = tp;
                }
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
            LogIfDebugPrint("getRange unlock unsafe bits");
            try
            {
                // A column or row needs at least 7 matching pixels to be part of a run.
                double minimalFieldMod = 7;
                System.Collections.Generic.List<Range> xPixelRange = new System.Collections.Generic.List<Range>();
                System.Collections.Generic.List<Range> yPixelRange = new System.Collections.Generic.List<Range>();

                #region Вычисляем координаты цветных объектов по оси X
                {
                    int start = -1;
                    int end = -1;
                    for (int x = 0; x < xPixelCountArray.Length; x++)
                    {
                        if (xPixelCountArray[x] >= minimalFieldMod)
                        {
                            if (start == -1)
                            {
                                start = x;
                            }
                            end = x;
                        }
                        else if (start != -1)
                        {
                            xPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        xPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                #region Вычисляем координаты цветных объектов по оси Y
                {
                    int start = -1;
                    int end = -1;
                    for (int y = 0; y < yPixelCountArray.Length; y++)
                    {
                        if (yPixelCountArray[y] >= minimalFieldMod)
                        {
                            if (start == -1)
                            {
                                start = y;
                            }
                            end = y;
                        }
                        else if (start != -1)
                        {
                            yPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        yPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                Range xMaxLength = new Range(0, 0);
                Range yMaxHeight = new Range(0, 0);

                //Определяем самую длинную из искомых строк, которая состоит из белых квадратов
                // The leftmost run longer than 30 columns is chosen. With none, the result holds
                // (0,0).
                foreach (Range xRange in xPixelRange)
                {
                    if (xRange.length() > 30)
                    {
                        xMaxLength = xRange;
                        break;
                    }
                }

                // The break makes this the topmost row run longer than 30. With none, yMaxHeight
                // stays (0,0).
                int maxLengthYR = 0;
                foreach (Range yRange in yPixelRange)
                {
                    if (yRange.length() > 30 && maxLengthYR < yRange.length())
                    {
                        yMaxHeight = yRange;
                        maxLengthYR = yRange.length();
                        break;
                    }
                }
                if (needOnly)
                {
                    LogIfDebugPrint("getRange complete one xr:" + xMaxLength.ToString() + " yr:" + yMaxHeight.ToString());
                    return new System.Collections.Generic.List<RangeStruct>()
                {
                    new RangeStruct(xMaxLength, yMaxHeight)
                };
                }
                else
                {
                    // When needOnly is false, the list holds one pair per column run, in
                    // left-to-right order.
                    System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
                    foreach (Range xRange in xPixelRange)
                    {
                        rangeMultiple.Add(new RangeStruct(xRange, yMaxHeight));
                    }
                    LogIfDebugPrint(string.Format("getRange complete miltiple {0}", rangeMultiple.Count));
                    return rangeMultiple;
                }
            }
            catch (System.Exception ex)
            {
                // Logged failures fall through to the empty list returned below.
                LogIfDebugPrint("getRange exception: " + ex.Message);
            }
            return new System.Collections.Generic.List<RangeStruct>();
        }

        private unsafe System.Collections.Generic.List<RangeStruct> getRangeNew(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true,
            int threshold = 7,
            double minYPercent = 0, double maxYPercent = 1,
            double minXPercent = 0, double maxXPercent = 1,
            int fixedBetweenValue = 5)
        {
            // Generalises getRange: the counted area, the minimum count per column or row and the
            // channel tolerance all come from parameters. The defaults of 7 and 5 with the full
            // 0..1 area count the same pixels as getRange. The fixedBetweenValue parameter hides
            // the class field of the same name inside this method.
            LogIfDebugPrint(string.Format("getRange start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            int width = bitmap.Width;
            int height = bitmap.Height;
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            int[] xPixelCountArray = new int[bitmap.Width];
            int[] yPixelCountArray = new int[bitmap.Height];

            // Fractions become inclusive pixel bounds by truncation. Example: width 1920 with 0.25
            // and 0.75 counts columns 480..1440. With maxXPercent 1 the bound equals width, which
            // the loop never reaches, so the last column is included.
            int xThreshold = (int)(width * minXPercent);
            int xThreshold2 = (int)(width * maxXPercent);

            int yThreshold = (int)(height * minYPercent);
            int yThreshold2 = (int)(height * maxYPercent);

            System.IntPtr Scan0 = bitmapData.Scan0;

            LogIfDebugPrint("getRange start unsafe");

            byte* p = (byte*)Scan0.ToPointer();
            byte* tp = p;

            System.Drawing.Color baseColor = color;

            byte baseColorG = baseColor.G;
            byte baseColorB = baseColor.B;
            byte baseColorR = baseColor.R;
            try
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        byte b = *(p++);//blue  
                        byte g = *(p++);//green  
                        byte r = *(p++);//red 
                        // A pixel counts only inside both bounds and within the parameter
                        // tolerance, and it then adds to its column and its row together.
                        if (x >= xThreshold && x <= xThreshold2 &&
                            y >= yThreshold && y <= yThreshold2 &&
                            System.Math.Abs(r - baseColorR) < fixedBetweenValue && System.Math.Abs(baseColorB - b) < fixedBetweenValue && System.Math.Abs(baseColorG - g) < fixedBetweenValue)
                        {
                            xPixelCountArray[x]++;
                            yPixelCountArray[y]++;
                        }
                    }
                    tp += bitmapData.Stride;
                    p = tp;
                }
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
            LogIfDebugPrint("getRange unlock unsafe bits");
            try
            {
                System.Collections.Generic.List<Range> xPixelRange = new System.Collections.Generic.List<Range>();
                System.Collections.Generic.List<Range> yPixelRange = new System.Collections.Generic.List<Range>();

                #region Вычисляем координаты цветных объектов по оси X
                {
                    int start = -1;
                    int end = -1;
                    for (int x = 0; x < xPixelCountArray.Length; x++)
                    {
                        // threshold sets the minimum count per column and per row. With the
                        // default 7, a column with 6 matches ends or skips a run.
                        if (xPixelCountArray[x] >= threshold)
                        {
                            if (start == -1)
                            {
                                start = x;
                            }
                            end = x;
                        }
                        else if (start != -1)
                        {
                            xPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        xPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                #region Вычисляем координаты цветных объектов по оси Y
                {
                    int start = -1;
                    int end = -1;
                    for (int y = 0; y < yPixelCountArray.Length; y++)
                    {
                        if (yPixelCountArray[y] >= threshold)
                        {
                            if (start == -1)
                            {
                                start = y;
                            }
                            end = y;
                        }
                        else if (start != -1)
                        {
                            yPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        yPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                Range xMaxLength = new Range(0, 0);
                Range yMaxHeight = new Range(0, 0);

                //Определяем самую длинную из искомых строк, которая состоит из белых квадратов
                foreach (Range xRange in xPixelRange)
                {
                    // As in getRange, the first column run from the left longer than 30 is chosen,
                    // and (0,0) remains when none is.
                    if (xRange.length() > 30)
                    {
                        xMaxLength = xRange;
                        break;
                    }
                }

                int maxLengthYR = 0;
                foreach (Range yRange in yPixelRange)
                {
                    if (yRange.length() > 30 && maxLengthYR < yRange.length())
                    {
                        yMaxHeight = yRange;
                        maxLengthYR = yRange.length();
                        break;
                    }
                }
                if (needOnly)
                {
                    LogIfDebugPrint("getRange complete one xr:" + xMaxLength.ToString() + " yr:" + yMaxHeight.ToString());
                    return new System.Collections.Generic.List<RangeStruct>()
                {
                    new RangeStruct(xMaxLength, yMaxHeight)
                };
                }
                else
                {
                    // Every column run is returned with the same row run, whatever its length.
                    System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
                    foreach (Range xRange in xPixelRange)
                    {
                        rangeMultiple.Add(new RangeStruct(xRange, yMaxHeight));
                    }
                    LogIfDebugPrint(string.Format("getRange complete miltiple {0}", rangeMultiple.Count));
                    return rangeMultiple;
                }
            }
            catch (System.Exception ex)
            {
                LogIfDebugPrint("getRange exception: " + ex.Message);
            }
            return new System.Collections.Generic.List<RangeStruct>();
        }

        private unsafe System.Collections.Generic.List<RangeStruct> getRangeWildberriesHalfScreen(System.Drawing.Bitmap bitmap, System.Drawing.Color color, bool needOnly = true)
        {
            // Same counting and selection as getRange, but only pixels in the right half of the
            // image are counted.
            LogIfDebugPrint(string.Format("getRange start w:{0} h:{1} need only {2}", bitmap.Width, bitmap.Height, needOnly));

            int width = bitmap.Width;
            int height = bitmap.Height;
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            int[] xPixelCountArray = new int[bitmap.Width];
            int[] yPixelCountArray = new int[bitmap.Height];


            // Truncated half width. Columns from this index to the last are counted, so a width of
            // 1365 counts columns 682..1364.
            int xCenter = (int)(bitmap.Width * 0.5);


            System.IntPtr Scan0 = bitmapData.Scan0;

            LogIfDebugPrint("getRange start unsafe");

            byte* p = (byte*)Scan0.ToPointer();
            byte* tp = p;

            System.Drawing.Color baseColor = color;

            byte baseColorG = baseColor.G;
            byte baseColorB = baseColor.B;
            byte baseColorR = baseColor.R;
            try
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        byte b = *(p++);//blue  
                        byte g = *(p++);//green  
                        byte r = *(p++);//red 
                        // Columns left of xCenter never count, so their counts stay 0 and no
                        // column run can start there.
                        if (x >= xCenter
                            && System.Math.Abs(r - baseColorR) < 5 && System.Math.Abs(baseColorB - b) < 5 && System.Math.Abs(baseColorG - g) < 5)
                        {
                            xPixelCountArray[x]++;
                            yPixelCountArray[y]++;
                        }
                    }
                    tp += bitmapData.Stride;
                    p = tp;
                }
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
            LogIfDebugPrint("getRange unlock unsafe bits");
            try
            {
                double minimalFieldMod = 7;
                System.Collections.Generic.List<Range> xPixelRange = new System.Collections.Generic.List<Range>();
                System.Collections.Generic.List<Range> yPixelRange = new System.Collections.Generic.List<Range>();

                #region Вычисляем координаты цветных объектов по оси X
                {
                    int start = -1;
                    int end = -1;
                    for (int x = 0; x < xPixelCountArray.Length; x++)
                    {
                        if (xPixelCountArray[x] >= minimalFieldMod)
                        {
                            if (start == -1)
                            {
                                start = x;
                            }
                            end = x;
                        }
                        else if (start != -1)
                        {
                            xPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        xPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                #region Вычисляем координаты цветных объектов по оси Y
                {
                    int start = -1;
                    int end = -1;
                    for (int y = 0; y < yPixelCountArray.Length; y++)
                    {
                        if (yPixelCountArray[y] >= minimalFieldMod)
                        {
                            if (start == -1)
                            {
                                start = y;
                            }
                            end = y;
                        }
                        else if (start != -1)
                        {
                            yPixelRange.Add(new Range(start, end));
                            start = -1;
                            end = -1;
                        }
                    }
                    if (start != -1)
                    {
                        yPixelRange.Add(new Range(start, end));
                    }
                }
                #endregion

                Range xMaxLength = new Range(0, 0);
                Range yMaxHeight = new Range(0, 0);

                //Определяем самую длинную из искомых строк, которая состоит из белых квадратов
                foreach (Range xRange in xPixelRange)
                {
                    // The first column run longer than 30 from xCenter rightwards is chosen.
                    if (xRange.length() > 30)
                    {
                        xMaxLength = xRange;
                        break;
                    }
                }

                int maxLengthYR = 0;
                foreach (Range yRange in yPixelRange)
                {
                    if (yRange.length() > 30 && maxLengthYR < yRange.length())
                    {
                        yMaxHeight = yRange;
                        maxLengthYR = yRange.length();
                        break;
                    }
                }
                if (needOnly)
                {
                    LogIfDebugPrint("getRange complete one xr:" + xMaxLength.ToString() + " yr:" + yMaxHeight.ToString());
                    return new System.Collections.Generic.List<RangeStruct>()
                {
                    new RangeStruct(xMaxLength, yMaxHeight)
                };
                }
                else
                {
                    // Column runs here can only lie in the right half, and each is paired with the
                    // same row run.
                    System.Collections.Generic.List<RangeStruct> rangeMultiple = new System.Collections.Generic.List<RangeStruct>();
                    foreach (Range xRange in xPixelRange)
                    {
                        rangeMultiple.Add(new RangeStruct(xRange, yMaxHeight));
                    }
                    LogIfDebugPrint(string.Format("getRange complete miltiple {0}", rangeMultiple.Count));
                    return rangeMultiple;
                }
            }
            catch (System.Exception ex)
            {
                LogIfDebugPrint("getRange exception: " + ex.Message);
            }
            return new System.Collections.Generic.List<RangeStruct>();
        }

        private unsafe double CalculateRGBColorDistance(byte* color1, byte* color2)
        {
            // Euclidean distance over three consecutive bytes, comparing byte i of one colour with
            // byte i of the other. Both pointers must use the same byte order. Example: bytes
            // 0,0,0 against 30,40,0 give sqrt(900+1600) = 50.
            int rDiff = *color2 - *color1;
            int gDiff = color2[1] - color1[1];
            int bDiff = color2[2] - color1[2];

            return System.Math.Sqrt(rDiff * rDiff + gDiff * gDiff + bDiff * bDiff);
        }

        private unsafe bool CalculateRGBColorDiff(byte* color1, byte* color2)
        {
            // True only when each of the three byte pairs differs by strictly less than the
            // fixedBetweenValue field. A single channel at or beyond the tolerance fails the whole
            // match.
            return System.Math.Abs(*color1 - *color2) < fixedBetweenValue && System.Math.Abs(color1[1] - color2[1]) < fixedBetweenValue && System.Math.Abs(color1[2] - color2[2]) < fixedBetweenValue;
        }

        private unsafe void filterImage(ref System.Drawing.Bitmap filterBitmap)
        {
            // Rewrites the bitmap in place: pixels within a distance below 50 of one fixed colour
            // become white, and all others become black. A zero-width bitmap is returned untouched
            // before any locking.
            if (filterBitmap.Width == 0)
            {
                return;
            }
            int width = filterBitmap.Width;
            int height = filterBitmap.Height;
            // Locked for read and write as 24bpp, so the writes through pOrigin change the bitmap
            // itself when it is unlocked.
            System.Drawing.Imaging.BitmapData bitmapData = filterBitmap.LockBits(new System.Drawing.Rectangle(0, 0, filterBitmap.Width, filterBitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            System.IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                byte* p = (byte*)Scan0.ToPointer();
                byte* tp = p;
                {
                    // The reference colour is parsed once per call, and the bytes are stored in
                    // the same order as the pixel data.
                    System.Drawing.Color baseColor = System.Drawing.ColorTranslator.FromHtml("#F9E7F5");
                    // Pixel bytes of a locked Format24bppRgb bitmap go in B, G, R order.
                    byte[] baseColorArray = new byte[] { baseColor.B, baseColor.G, baseColor.R };
                    for (int y = 0; y < height; ++y)
                    {
                        for (int x = 0; x < width; ++x)
                        {
                            // pOrigin keeps the current pixel and p moves on first, so the
                            // continue in the white branch does not skip the step to the next
                            // pixel.
                            byte* pOrigin = p;

                            p += 3;
                            // Pins baseColorArray so that its address can be passed as a byte
                            // pointer. The pin lasts only for this block, for each pixel.
                            fixed (byte* pbaseColorArray = &baseColorArray[0])
                            {
                                // Strictly below 50: a pixel at distance exactly 50, like the
                                // 0,0,0 against 30,40,0 example, turns black.
                                if (CalculateRGBColorDistance(pbaseColorArray, pOrigin) < 50)
                                {
                                    // All three bytes set to 0xFF make the pixel white, and
                                    // continue skips the black write that follows.
                                    pOrigin[0] = 0xFF;
                                    pOrigin[1] = 0xFF;
                                    pOrigin[2] = 0xFF;
                                    continue;
                                }
                                // Reached only when the distance is 50 or more, and all three
                                // bytes are cleared to black.
                                pOrigin[0] = 0;
                                pOrigin[1] = 0;
                                pOrigin[2] = 0;
                            }
                        }
                        // Moves to the next row by Stride so that row padding bytes are never read
                        // or written.
                        tp += bitmapData.Stride;
                        p = tp;
                    }
                }
            }
            finally
            {
                filterBitmap.UnlockBits(bitmapData);
            }
        }
    }
}
