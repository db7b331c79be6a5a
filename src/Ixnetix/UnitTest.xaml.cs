/*
 * Runs an OCR regression check from a window. Each button starts a worker thread that feeds every
 * image in a Test subfolder to a MainWindow's recognizer for one MARKETPLACE_MODE, then compares
 * the returned text with the answer encoded in the file name. Window_Loaded must run first: it
 * builds the pass and unpass categories shown in myTreeView and, through startTest, creates the
 * shared MainWindow held in point. Results and both counters change only through
 * Dispatcher.Invoke, because they are bound to the UI. The All and TestDir buttons and testDir use
 * fresh MainWindow instances instead of point, and they take no lock.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ixnetix
{
    /// <summary>
    /// Interaction logic for UnitTest.xaml
    /// </summary>
    public partial class UnitTest : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Counts images whose recognized text matched the file-name answer. The setter raises
        /// PropertyChanged so the bound text updates.
        /// </summary>
        private int passedTestCount;
        public int PassedTestCount
        {
            get { return passedTestCount; }
            set
            {
                passedTestCount = value;
                OnPropertyChanged("PassedTestCount");
            }
        }

        /// <summary>
        /// Counts mismatched images, the counterpart of passedTestCount. A run that clears results
        /// resets both counters to zero.
        /// </summary>
        private int assertTestCount;

        public int AssertTestCount
        {
            get { return assertTestCount; }
            set { assertTestCount = value; OnPropertyChanged("AssertTestCount"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public UnitTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// categories[0] is pass and categories[1] is unpass, in the order the TreeView shows them.
        /// </summary>
        ObservableCollection<Category> categories;
        Category pass;
        Category unpass;

        /// <summary>
        /// The shared recognizer created by startTest. The single-folder buttons pass it to
        /// unifiedTest and lock on it, so only one of those runs uses it at a time.
        /// </summary>
        private MainWindow point;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //wb, ozon, yandex
            //подготовка к работе с категориями
            categories = new ObservableCollection<Category>();
            // The Name strings are the labels shown in the tree. Adding pass before unpass keeps
            // the index order described on categories.
            pass = new Category { Name = "Прошел", Files = new ObservableCollection<Ixnetix.File>() };
            categories.Add(pass);
            unpass = new Category { Name = "Не прошел", Files = new ObservableCollection<Ixnetix.File>() };
            categories.Add(unpass);
            myTreeView.ItemsSource = categories;

            //корректное отображение информации
            this.DataContext = this;
            //объект для проверки
            startTest();

        }


        void startTest()
        {
            // Created on the UI thread, because MainWindow is a WPF window. This class never calls
            // Show on it and only calls its methods and fields.
            point = new MainWindow();
            point.stopHook();
            WindowLog windowLog = new WindowLog();
            windowLog.Show();
            point.windowLog = windowLog;
        }

        /// <summary>
        /// Runs on a worker thread. name goes before a tab in each result's FileName, and clear
        /// empties both lists and counters first. The point parameter shadows the field, so callers
        /// must pass a MainWindow; a null makes the first recognizer call throw.
        /// </summary>
        void unifiedTest(string pathName, string name, MARKETPLACE_MODE mode, bool clear = true, MainWindow point = null)
        {
            if (clear)
            {
                // Clearing goes through the dispatcher so the bound collections and counters
                // change on the UI thread. With clear false, as All_Click uses it, results of
                // several runs accumulate.
                this.Dispatcher.Invoke(() =>
                {
                    pass.Files.Clear();
                    unpass.Files.Clear();
                    AssertTestCount = 0;
                    PassedTestCount = 0;

                });
            }
            // The path resolves against the process's current directory, five levels up: a working
            // directory of repo/src/Ixnetix/bin/Debug/net with pathName WB gives repo/Test/WB/. A
            // missing folder makes GetFiles throw. Every file found is loaded as an image, so a
            // non-image file ends the run with an exception.
            string pathFolder = System.IO.Path.GetFullPath("../../../../../Test/" + pathName + "/");
            string[] files = Directory.GetFiles(pathFolder);
            //тестирование ocr
            //переменная для засекания времени 
            Stopwatch stopwatchOcr = new Stopwatch();
            // An empty folder adds nothing, so the lists stay as they were after the optional
            // clear.
            for (int i = 0; i < files.Length; i++)
            {

                // Forces a full collection before each image. It runs before the stopwatch
                // restarts, so its cost is not timed.
                GC.Collect();
                Bitmap bmp;
                // The loaded image is copied into a new Bitmap and then disposed, so the file
                // itself is not held open while the copy is processed.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(files[i]))
                    bmp = new Bitmap(image);
                //запуск таймера
                stopwatchOcr.Restart();
                //парс имени файла
                //имя файла = ответ
                string correctData = System.IO.Path.GetFileNameWithoutExtension(files[i]).Split('_')[0];
                // correctData is the text before the first underscore of the file name: 4521_2.png
                // expects 4521, and a name with no underscore expects the whole name. rezult keeps
                // its initial value for any mode the switch does not list.
                string rezult = "";
                // Each mode calls its own recognizer with a fixed hex string. The stopwatch
                // restarted just before, so the timing covers only this step.
                switch (mode)
                {
                    case MARKETPLACE_MODE.WILDBERRIES_NPOS:
                        // ref lets the recognizer replace bmp. The Dispose at the end of the
                        // iteration releases whichever bitmap bmp holds by then.
                        rezult = point.ocrFromBitmapWildberriesNPOS(ref bmp, "#000000");
                        break;
                    case MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS:
                        rezult = point.ocrFromBitmapWildberriesNPOSPlus(ref bmp, "#8f46db");
                        break;
                    case MARKETPLACE_MODE.WILDBERRIES_DESKTOP:
                        // Calibration runs on the same bitmap before recognition, and its time
                        // counts toward this file.
                        point.calibrationWBDesktop(bmp, false);
                        rezult = point.ocrFromBitmapWildberriesDesktop(ref bmp, "#EFF1F4");
                        break;
                    case MARKETPLACE_MODE.OZON:
                        rezult = point.ocrFromBitmapOzon(ref bmp, "#CDDCE0");
                        break;
                    case MARKETPLACE_MODE.YANDEX:
                        rezult = point.ocrFromBitmapYM(ref bmp, "#FFCC00", false);
                        break;
                }
                //остановка таймера
                stopwatchOcr.Stop();
                // This is an exact, case-sensitive comparison: an extra space or a missing digit
                // makes the file fail.
                if (rezult != correctData)
                {
                    // Invoke blocks until the UI thread has run the lambda, so the captured loop
                    // variable i and the stopwatch still hold this file's values. The time is cut
                    // to whole milliseconds, so 153.8 becomes 153.
                    this.Dispatcher.Invoke(() =>
                    {
                        unpass.Files.Add(new Ixnetix.File { FileName = name + "\t" + files[i], TimeInMilliseconds = (int)stopwatchOcr.Elapsed.TotalMilliseconds, ResultText = rezult });
                        AssertTestCount++;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        pass.Files.Add(new Ixnetix.File { FileName = name + "\t" + files[i], TimeInMilliseconds = (int)stopwatchOcr.Elapsed.TotalMilliseconds, ResultText = rezult });
                        PassedTestCount++;
                    });
                }
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Runs the same loop as unifiedTest, fixed to the WBNPOS folder and mode. It does not
        /// clear earlier results, add a name prefix or take the lock. It sets point.mode first,
        /// which the check inside the loop then requires.
        /// </summary>
        void testWBNPOS()
        {
            point.mode = MARKETPLACE_MODE.WILDBERRIES_NPOS;

            string pathFolder = System.IO.Path.GetFullPath("../../../../../Test/WBNPOS/");
            string[] files = Directory.GetFiles(pathFolder);
            //тестирование ocr
            //переменная для засекания времени 
            Stopwatch stopwatchOcr = new Stopwatch();
            for (int i = 0; i < files.Length; i++)
            {

                GC.Collect();
                Bitmap bmp;
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(files[i]))
                    bmp = new Bitmap(image);
                //запуск таймера
                stopwatchOcr.Restart();
                //парс имени файла
                //имя файла = ответ
                string correctData = System.IO.Path.GetFileNameWithoutExtension(files[i]).Split('_')[0];
                string rezult = "";

                if (point.mode == MARKETPLACE_MODE.WILDBERRIES_NPOS)
                {
                    rezult = point.ocrFromBitmapWildberriesNPOS(ref bmp, "#000000");
                }

                //остановка таймера
                stopwatchOcr.Stop();
                if (rezult != correctData)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        unpass.Files.Add(new Ixnetix.File { FileName = files[i], TimeInMilliseconds = (int)stopwatchOcr.Elapsed.TotalMilliseconds, ResultText = rezult });
                        AssertTestCount++;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        pass.Files.Add(new Ixnetix.File { FileName = files[i], TimeInMilliseconds = (int)stopwatchOcr.Elapsed.TotalMilliseconds, ResultText = rezult });
                        PassedTestCount++;
                    });

                }
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Works like testWBNPOS for the WBDesktop folder, with two differences. The expected text
        /// is the whole file name without extension, not the part before an underscore. No
        /// calibration call runs before recognition.
        /// </summary>
        void testWBDesktop()
        {
            point.mode = MARKETPLACE_MODE.WILDBERRIES_DESKTOP;

            string pathFolder = System.IO.Path.GetFullPath("../../../../../Test/WBDesktop/");
            string[] files = Directory.GetFiles(pathFolder);
            //тестирование ocr
            //переменная для засекания времени 
            Stopwatch stopwatchOcr = new Stopwatch();
            for (int i = 0; i < files.Length; i++)
            {

                GC.Collect();
                Bitmap bmp;
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(files[i]))
                    bmp = new Bitmap(image);
                //запуск таймера
                stopwatchOcr.Restart();
                //парс имени файла
                //имя файла = ответ
                string correctData = System.IO.Path.GetFileNameWithoutExtension(files[i]);
                string rezult = "";

                if (point.mode == MARKETPLACE_MODE.WILDBERRIES_DESKTOP)
                {
                    rezult = point.ocrFromBitmapWildberriesDesktop(ref bmp, "#EFF1F4");
                }

                //остановка таймера
                stopwatchOcr.Stop();
                if (rezult != correctData)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        unpass.Files.Add(new Ixnetix.File { FileName = files[i], TimeInMilliseconds = (int)stopwatchOcr.Elapsed.TotalMilliseconds, ResultText = rezult });
                        AssertTestCount++;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        pass.Files.Add(new Ixnetix.File { FileName = files[i], TimeInMilliseconds = (int)stopwatchOcr.Elapsed.TotalMilliseconds, ResultText = rezult });
                        PassedTestCount++;
                    });

                }
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Only raises PassedTestCount by one, which refreshes the bound counter.
        /// </summary>
        private void button_change_Click(object sender, RoutedEventArgs e)
        {
            PassedTestCount++;
        }

        //поток для тестирования
        Thread workerThreadTest;
        /// <summary>
        /// Each click starts another thread; workerThreadTest keeps only the latest, and earlier
        /// runs go on. Runs on the shared point wait for the earlier one to finish.
        /// </summary>
        private void WB_Click(object sender, RoutedEventArgs e)
        {
            // Each run passes clear true, so whichever run gets the lock next wipes the results of
            // the one before it.
            workerThreadTest = new Thread(() => { lock (point) unifiedTest("WB", "WB", MARKETPLACE_MODE.WILDBERRIES_NPOS, true, point); });
            workerThreadTest.Start();
        }

        private void WBNPOS_Click(object sender, RoutedEventArgs e)
        {
            workerThreadTest = new Thread(() => { lock (point) unifiedTest("WBNPOS", "WBNPOS", MARKETPLACE_MODE.WILDBERRIES_NPOS, true, point); });
            workerThreadTest.Start();
        }


        private void WBDesktop_Click(object sender, RoutedEventArgs e)
        {
            workerThreadTest = new Thread(() => { lock (point) unifiedTest("WBDesktop", "WBDesktop", MARKETPLACE_MODE.WILDBERRIES_DESKTOP, true, point); });
            workerThreadTest.Start();
        }

        private void OZ_Click(object sender, RoutedEventArgs e)
        {
            workerThreadTest = new Thread(() => { lock (point) unifiedTest("OZON", "OZON", MARKETPLACE_MODE.OZON, true, point); });
            workerThreadTest.Start();
        }

        private void YM_Click(object sender, RoutedEventArgs e)
        {
            workerThreadTest = new Thread(() => { lock (point) unifiedTest("YM", "YM", MARKETPLACE_MODE.YANDEX, true, point); });
            workerThreadTest.Start();
        }

        /// <summary>
        /// The local point shadows the field. Two fresh MainWindow instances let both folders run
        /// in parallel without a lock, and clear false mixes their results in the same lists.
        /// Counter increments stay consistent because each ++ runs on the UI thread through Invoke.
        /// workerThreadTest ends up referring only to the second thread.
        /// </summary>
        private void All_Click(object sender, RoutedEventArgs e)
        {
            MainWindow point = new MainWindow();
            workerThreadTest = new Thread(() => unifiedTest("WB", "WB", MARKETPLACE_MODE.WILDBERRIES_NPOS, false, point));
            workerThreadTest.Start();

            MainWindow secondPoint = new MainWindow();
            workerThreadTest = new Thread(() => unifiedTest("WBNPOS", "WBNPOS", MARKETPLACE_MODE.WILDBERRIES_NPOS, false, secondPoint));
            workerThreadTest.Start();
        }

        private void TestDir_Click(object sender, RoutedEventArgs e)
        {
            MainWindow point = new MainWindow();
            // The fresh MainWindow means this run neither waits for nor blocks runs on the shared
            // point. It clears results that other running threads are still adding to.
            workerThreadTest = new Thread(() => unifiedTest("Test", "Test", MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS, true, point));
            workerThreadTest.Start();
        }
        
        /// <summary>
        /// Environment.Exit ends the process with code 0. That includes worker threads still
        /// running a test, which as foreground threads would otherwise keep the process alive after
        /// the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            point = null;

            Environment.Exit(0);
        }

        /// <summary>
        /// Shared by the *Test_Click handlers: runs the Test folder in the given mode on a fresh
        /// MainWindow and clears earlier results first. It takes no lock, so repeated clicks run
        /// side by side.
        /// </summary>
        void testDir(MARKETPLACE_MODE mode)
        {
            MainWindow point = new MainWindow();
            workerThreadTest = new Thread(() => unifiedTest("Test", "Test", mode, true, point));
            workerThreadTest.Start();
        }

        private void WBTest_Click(object sender, RoutedEventArgs e)
        {
            testDir(MARKETPLACE_MODE.WILDBERRIES_NPOS);
        }

        private void WBNPOSTest_Click(object sender, RoutedEventArgs e)
        {
            testDir(MARKETPLACE_MODE.WILDBERRIES_NPOS);
        }

        private void WBDesktopTest_Click(object sender, RoutedEventArgs e)
        {
            testDir(MARKETPLACE_MODE.WILDBERRIES_DESKTOP);
        }

        private void OZTest_Click(object sender, RoutedEventArgs e)
        {
            testDir(MARKETPLACE_MODE.OZON);
        }

        private void YMTest_Click(object sender, RoutedEventArgs e)
        {
            testDir(MARKETPLACE_MODE.YANDEX);
        }
    }
}
