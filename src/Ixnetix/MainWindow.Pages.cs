/*
 * Drives the main window's pages: login, the PVZ choice, the work page with its three tabs, and
 * the settings panel. It also runs a guided tutorial overlay, a one-off recognition test, and
 * printing of barcode or QR labels and numbered labels. Login awaits login() and branches on the
 * status code, the success flag and how many entries observableCollectionPVZInformation holds.
 * Only the single-entry branch opens the work page here. The tutorial is a small state machine:
 * currentStageTutoial and the enabled state of the settings buttons decide which step list the
 * next click on button_settings loads. Window_Loaded must finish readConfig before FormLoaded is
 * set, because regenerateBarCodePreview does nothing until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Net.Http;
using Notification.Wpf;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Windows.Controls;
using System.IO.Compression;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Runtime;
using Newtonsoft.Json.Converters;
using OverlayTutorial;
using System.Threading.Tasks;
using System.Media;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Ixnetix
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads the credentials into the username and password fields before login() is awaited.
        /// The checks then run in a fixed order: HTTP status first, then the success flag, then the
        /// number of bound PVZ entries. Each failure shows its message through
        /// showErrorAndLinkToCabinet and returns, so the work page opens only when all checks pass.
        /// </summary>
        private async void button_login_Click(object sender, RoutedEventArgs e)
        {
            username = textBox_login.Text;
            password = textBox_password.Password;

            // логинимся и получаем токен
            (bool isSucsessLogin, string text, int statusCode) responseData = await login();
            // Any status other than 200 stops the login here. A 401 gets the wrong-credentials
            // text. Every other status shows the response text.
            if (responseData.statusCode != 200)
            {
                if (responseData.statusCode == 401)
                {
                    showErrorAndLinkToCabinet("Введен неверный логин или пароль", "Для входа в программу используются логин/пароль сотрудника ( не логин/пароль для сайта ). Проверьте правильность ввода данных или уточните их в личном кабинете");
                }
                else
                {
                    // OS version 6.1 gets a longer message about the SSL/TLS channel error, with
                    // the response text appended. On other versions the plain text is shown, and a
                    // null text becomes an empty string.
                    if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                    {
                        showErrorAndLinkToCabinet("Ошибка", "Обнаружен W7, если сообщение об ошибке содержит информацию \"Could not create SSL/TLS secure channel\", то ваша ОС не содержит в себе последние обновления безопасности Microsoft и работа приложения невозможна.\nОшибка:" + responseData.text);
                    }
                    else
                    {
                        showErrorAndLinkToCabinet("Ошибка", responseData.text ?? "");
                    }
                }
                return;
            }

            // A 200 response can still carry a failed login flag. That case gets the same
            // wrong-credentials message as a 401, with slightly different wording.
            if (!responseData.isSucsessLogin)
            {
                showErrorAndLinkToCabinet("Введен неверный логин или пароль", "Для входа в программу используются логин/пароль сотрудника. Проверьте правильность ввода данных или уточните их в личном кабинете");
                return;
            }
          
            if (observableCollectionPVZInformation.Count == 0)
            {
                showErrorAndLinkToCabinet("Отсутствуют привязанные ПВЗ", "Привяжите ПВЗ к сотруднику в личном кабинете");
                return;
            }

             // With exactly one bound PVZ there is nothing to choose, so its Id and
             // available-label count are taken at once and the work page opens without the
             // selection grid.
             if (observableCollectionPVZInformation.Count == 1)
             {
                pvz_id = observableCollectionPVZInformation[0].Id;
                updateLabelAvailable(observableCollectionPVZInformation[0].AvailableLabel.ToString());

                // The remember choice is written to dataSafe and persisted with saveSafeDict in
                // both branches. When unchecked, the stored login and pvz keys are removed and the
                // password is set to an empty string rather than removed.
                if (checkBox_remember.IsChecked.Value)
                    {
                        dataSafe["checkBox_remember"] = true.ToString();
                        dataSafe["login"] = textBox_login.Text;
                        dataSafe["password"] = textBox_password.Password;
                        saveSafeDict();
                    }
                    else
                    {
                        dataSafe["checkBox_remember"] = false.ToString();
                        if(dataSafe.ContainsKey("login"))
                            dataSafe.Remove("login");
                        if (dataSafe.ContainsKey("pvz"))
                            dataSafe.Remove("pvz");
                        dataSafe["password"] = "";
                        saveSafeDict();
                    }

                    // Counters kept from an earlier run are restored and passed to resendLabel.
                    // Both values go through Int32.Parse, so they must be stored as plain
                    // integers.
                    if (dataSafe.ContainsKey("label_printed"))
                    {
                        label_printed = Int32.Parse(dataSafe["label_printed"]);
                        timeLastPrint = Int32.Parse(dataSafe["timeLastPrint"]);
                        resendLabel();
                    }

                    grid_pvzChangePage.Visibility = Visibility.Collapsed;

                    toWorkPage();

                    // Warns when fewer than 500 labels are left, for example 499 shows the dialog
                    // and 500 does not. ShowDialog is modal, so the timer start and the tutorial
                    // below wait until the user closes it.
                    if (label_available < 500)
                    {
                        Log($"button_login_Click prepend notification");
                        MessageBoxNotification messageBoxNotification = new MessageBoxNotification("Информация ", $"Запас этикеток к печати заканчивается, передайте руководителю чтобы пополнил меня, ваша Ячейка.");
                        messageBoxNotification.Owner = this;
                        Log($"button_login_Click show dialog");
                        messageBoxNotification.ShowDialog();
                        Log($"button_login_Click end dialog");
                    }

                    if (mode == MARKETPLACE_MODE.WILDBERRIES_NPOS && WBDesktopCorrection == -1) // если у нас wb_npos и WBDesktopCorrection не обновлено
                        updateMarketplaceChange(mode);

                    // запускаем проверку обновлений этикеток
                    timerUpdateEtiketka.Start();
                    // The settings button appears only once the work page is reached. The solo
                    // tutorial then continues only if a tutorial run is already in progress.
                    button_settings.Visibility = Visibility.Visible;
                    afterLoginSoloPvzTutorial();
                    return;
            }

            if (observableCollectionPVZInformation.Count == 0)
            {
                showErrorAndLinkToCabinet("Моя ячейка", "У данного пользователя нет привязанных активных(не заблокированных) ПВЗ, вы можете их привязать в личном кабинете.");
                return;
            }
            
          
            // More than one PVZ: the selection grid is shown by giving it the window's own
            // Visibility value. The user then picks an entry on that page, and the multi-PVZ
            // tutorial steps start if a tutorial is running.
            grid_pvzChangePage.Visibility = Visibility;
            grid_pvzChangePage.UpdateLayout();
            afterLoginMultiplePvzTutorial();
        }

        /// <summary>
        /// Builds the work-page and settings-panel tour. It runs only while a tutorial is in
        /// progress, for example one started from Window_Loaded or label_forgetPassword_Click. The
        /// settings button is disabled first so the user cannot open the panel early. It is enabled
        /// again by tutorialStepSettingsBegin when the printer-size step is finished.
        /// </summary>
        private void afterLoginSoloPvzTutorial(){
            if (!_tutorialService.inProcessTutorial)
                return;

            button_settings.IsEnabled = false;

            currentStageTutoial = TUTORIAL_STAGE.MAIN;
            _tutorialService.ClearStep();
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Тут показывается количество доступных для печати этикеток. Оно индивидуально для каждого ПВЗ, вы можете пополнить баланс ПВЗ в личном кабинете на сайте. Будьте внимательны - после пополнения этикетки попадают на общий баланс аккаунта и вам необходимо распределить общий баланс по каждому ПВЗ.",
                needNextButton = true,
                TargetElement = textBlock_etiketka,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Тут показывается количество распечатанных за запуск программы этикеток. После перезапуска программы это число сбрасывается.",
                needNextButton = true,       
                TargetElement = textBlock_printedEtiketka,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Тут показывается выбранный для печати принтер. Изменить его можно на панели настроек.",
                needNextButton = true,       
                TargetElement = textBlock_printer,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Тут показывается выбранный размер этикетки для печати. Данный размер должен совпадать с размером этикеток, заправленных в принтер.",
                needNextButton = true,
                TargetElement = textBlock_sizeEtiketka,
                OnStepCompleted = tutorialStepSettingsBegin,
                needPrevButton = true,
            });
            // This step has no Next button and no target. The tour moves on only when the user
            // clicks the settings button, which in stage MAIN calls nextStep.
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "На заголовке окна расположена кнопка вызова панели настроек с надписью 'Настройки'. Нажмите на неё для продолжения обучения",
                TargetElement = null,
                needPrevButton = true,
            });
            // First step inside the settings panel. It has no Back button, so the user cannot step
            // back to the instruction that asked them to open the panel.
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Выпадающий список, позволяющий выбрать принтер для печати из списка установленных в системе.",
                needNextButton = true,
                TargetElement = comboBox_printer,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Выпадающий список, позволяющий выбрать размер этикеток для печати. Будьте внимательны - размер этикеток должен совпадать с размерами заправленных в принтер этикеток.",
                needNextButton = true,
                TargetElement = comboBox_size,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Переключатели, позволяющие выбрать горячую клавишу для старта автоматического распознавания",
                needNextButton = true,
                TargetElement = stackPanel_switchStart,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Переключатели, позволяющие выбрать горячую клавишу для повторной печати этикеток. Из-за особенностей работы, печать одинаковых повторяющихся номеров невозможна. Для повторной печати предыдущего распознанного номера необходимо нажать быструю клавишу или кнопку повторной печати.",
                needNextButton = true,
                TargetElement = stackPanel_switchRepeatPrint,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Счетчик, позволяющий либо ускорить, либо замедлить частоту распознавания. Установка высокой частоты (чем ниже значение, тем выше частота) на слабых компьютерах может приводить к зависаниями и некорректной работе программы.",
                needNextButton = true,
                TargetElement = numericUpDownDouble_timeoutAuto,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Список выбора маркетплейса. Режим и особенности распознавания для каждого маркетплейса или программы маркетплейса различаются, поэтому вам необходимо выбрать нужный маркетплейс при начале работы с программой. Некоторые режимы требуют дополнительной настройки, о чем сообщат дополнительно в диалоговых окнах.",
                needNextButton = true,
                TargetElement = listView_marketplace,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Кнопка для тестового распознавания номера ячейки. Позволяет убедиться в работоспособности программы. При успешном распознавании, будет выведено диалоговое окно с распознанным номером ячейки",
                needNextButton = true,
                TargetElement = button_testAutoFind,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Кнопка для перехода на self-test. Позволяет пошагово самостоятельно провести диагностику и исправить самые распространенные проблемы, без привлечения специалистов",
                needNextButton = true,
                TargetElement = button_yandexTestLink,
                needPrevButton = true,
            });
            // Finishing this step calls tutorialStepSettingsComplete. That unlocks both settings
            // buttons and moves the stage to AFTER_SETTINGS, so the next settings click loads the
            // work-panel tour.
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Кнопка для принудительного обновления программы. Программа имеет встроенную систему обновления, однако в случаях проблем с сетью или иных исключительных случаях вы можете запустить обновление самостоятельно.",
                needNextButton = true,
                TargetElement = button_update,
                OnStepCompleted = tutorialStepSettingsComplete,
                needPrevButton = true,
            });
            // завершающий шаг
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Для продолжения обучения нажмите кнопку 'Настройки' на заголовке ещё раз или же нажмите кнопку 'Закрыть панель настроек' для продолжения обучения.",
                TargetElement = null,
            });
            // Starts the overlay with the steps just added. ClearStep above removes any steps left
            // from the login-page tour.
            _tutorialService.StartTutorial();
        }

        /// <summary>
        /// Step callback that lets the user click the settings button again. It is used both to
        /// open the panel mid-tour and after the final step of the work-panel tour.
        /// </summary>
        private void tutorialStepSettingsBegin()
        {
            button_settings.IsEnabled = true;
        }

        /// <summary>
        /// Marks the settings part of the tour as done. It re-enables both buttons that toggle the
        /// panel and sets stage AFTER_SETTINGS, which button_settings_Click checks next.
        /// </summary>
        private void tutorialStepSettingsComplete()
        {
            button_settings.IsEnabled = true;
            button_settingsClose.IsEnabled = true;
            currentStageTutoial = TUTORIAL_STAGE.AFTER_SETTINGS;
        }

        /// <summary>
        /// Tour for the PVZ selection page, used only while a tutorial is running. Stage PVZ is set
        /// so that a settings click at this point matches neither tutorial branch in
        /// button_settings_Click.
        /// </summary>
        private void afterLoginMultiplePvzTutorial()
        {
            if (!_tutorialService.inProcessTutorial)
                return;

            currentStageTutoial = TUTORIAL_STAGE.PVZ;
            _tutorialService.ClearStep();

            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Здесь показывается список всех привязанных к сотруднику PVZ. Изменить привязку или добавить привязанный ПВЗ можно в личном кабинете на сайте.",
                needNextButton = true,
                TargetElement = listView_pvz,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "Выберите ПВЗ и нажмите на внопку 'Выбрать', чтобы продолжить обучение.",
                needNextButton = true,
                TargetElement = button_pvzChangeOk,
                needPrevButton = true,
            });
            _tutorialService.AddStep(new TutorialStep
            {
                Description = "",
                needSkipStep = true,
            });
            // ClearStep has ended the run, so StartTutorial starts it again: afterLoginSoloPvzTutorial
            // goes on only while a tutorial is in progress.
            _tutorialService.StartTutorial();
        }

        /// <summary>
        /// Switches from the login grid to the work grid and shows border_Work. UpdateLayout runs
        /// before the border is shown, so the tutorial steps that target elements on this page can
        /// find their positions.
        /// </summary>
        private void toWorkPage()
        {
            grid_loginPage.Visibility = Visibility.Collapsed;
            grid_workPage.Visibility = Visibility.Visible;
            grid_workPage.UpdateLayout();
            border_Work.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Starts the tutorial overlay on demand. It refuses with a message box while a run is
        /// already active, so two runs cannot overlap.
        /// </summary>
        private void label_forgetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (_tutorialService.inProcessTutorial)
            {
                System.Windows.MessageBox.Show("Обучение уже в процессе");
                return;
            }
            _tutorialService.StartTutorial();
        }

        /// <summary>
        /// Ends the whole process at once with exit code 0 instead of closing the window.
        /// </summary>
        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private void button_minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        
        /// <summary>
        /// Resets all three tab buttons to a transparent background and the same grey text colour.
        /// Each tab handler calls it first and then highlights only its own button.
        /// </summary>
        private void clearTabBackground()
        {
            this.button_tabAuto.Background = new SolidColorBrush(Colors.Transparent);
            this.button_tabAuto.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#667085"));
            
            this.button_tabShtrih.Background = new SolidColorBrush(Colors.Transparent);
            this.button_tabShtrih.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#667085"));
            

            this.button_tabNumeric.Background = new SolidColorBrush(Colors.Transparent);
            this.button_tabNumeric.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#667085"));
        }

        /// <summary>
        /// Highlights the numeric tab and shows its grid. The other two grids are collapsed, so
        /// exactly one tab grid is visible after any tab click.
        /// </summary>
        private void button_tabNumeric_Click(object sender, RoutedEventArgs e)
        {
            clearTabBackground();
            
            this.button_tabNumeric.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F9F5FF"));
            this.button_tabNumeric.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6941C6"));

            grid_tabAuto.Visibility = Visibility.Collapsed;
            grid_tabNumeric.Visibility = Visibility.Visible;
            grid_tabPrinterShtrih.Visibility = Visibility.Collapsed;
        }

        private void button_tabShtrih_Click(object sender, RoutedEventArgs e)
        {
            clearTabBackground();
            
            this.button_tabShtrih.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F9F5FF"));
            this.button_tabShtrih.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6941C6"));

            grid_tabAuto.Visibility = Visibility.Collapsed;
            grid_tabNumeric.Visibility = Visibility.Collapsed;
            grid_tabPrinterShtrih.Visibility = Visibility.Visible;
        }

        private void button_tabAuto_Click(object sender, RoutedEventArgs e)
        {
            clearTabBackground();
            
            this.button_tabAuto.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F9F5FF"));
            this.button_tabAuto.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6941C6"));

            grid_tabAuto.Visibility = Visibility.Visible;
            grid_tabPrinterShtrih.Visibility = Visibility.Collapsed;
            grid_tabNumeric.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// OnOff is called here only while flagRun is false, and from the Stop button only while it
        /// is true. A Start click while recognition runs, or a Stop click while stopped, does
        /// nothing.
        /// </summary>
        private void button_Start_Click(object sender, RoutedEventArgs e)
        {
            if (!flagRun)
            {
                OnOff();
            }
        }

        private void button_Stop_Click(object sender, RoutedEventArgs e)
        {
            if (flagRun)
            {
                OnOff();
            }
        }

        private void button_printLast_Click(object sender, RoutedEventArgs e)
        {
            printLast();
        }
        
        /// <summary>
        /// Fills the marketplace list, then loads the config and printer list, and only then sets
        /// FormLoaded. Selection handlers fired while readConfig sets controls therefore skip
        /// regenerateBarCodePreview. The second and third list entries share the same mode value,
        /// so only their Text tells them apart.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            listMarketplace = new ObservableCollection<ListItem>
            {
                new ListItem { Text = "Wildberries NPOS",         Image = (DrawingImage)this.Resources["WBNPOS"],    mode = MARKETPLACE_MODE.WILDBERRIES_NPOS, Opacity = 1},
                new ListItem { Text = "Wildberries NPOS+",        Image = (DrawingImage)this.Resources["WBNPOS"],    mode = MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS, Opacity = 1 },
                new ListItem { Text = "Wildberries NPOS+ (offline)", Image = (DrawingImage)this.Resources["WBNPOS"],    mode = MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS, Opacity = 1 },
                new ListItem { Text = "WB_PVZ",        Image = (DrawingImage)this.Resources["WBDesktop"], mode = MARKETPLACE_MODE.WILDBERRIES_DESKTOP, Opacity = 1 },
                new ListItem { Text = "OZON",                     Image = (DrawingImage)this.Resources["OZON"],      mode = MARKETPLACE_MODE.OZON, Opacity = 1 },
                new ListItem { Text = "Yandex market",            Image = (DrawingImage)this.Resources["YM"],        mode = MARKETPLACE_MODE.YANDEX, Opacity = 1 },
                new ListItem { Text = "Yandex market Partner",    Image = (DrawingImage)this.Resources["YM"],        mode = MARKETPLACE_MODE.YANDEX_PARTNER, Opacity = 1},
            };
            listView_marketplace.ItemsSource = listMarketplace;
            readConfig();
            getPrinterList();
            FormLoaded = true;

            updateMarketplaceImage();

            // A stored Tutorial value of false starts the tutorial on load, and true skips it.
            // With no stored key the value true is saved and no tutorial starts. Boolean.Parse
            // accepts only true/false text, in any letter case.
            if (dataSafe.ContainsKey("Tutorial"))
            {
                if (!Boolean.Parse(dataSafe["Tutorial"]))
                {
                    _tutorialService.StartTutorial();
                }
            }
            else
            {
                saveSettings("Tutorial", true.ToString());
            }
        }

        private void clearButtonMarketplace()
        {
        }
        
        private void button_WB_Click(object sender, RoutedEventArgs e)
        {
        }

        private void button_OZ_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void button_YM_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Captures the screen once and runs the recognizer for the current mode, either the remote
        /// or the local variant. It reports the result as a message box when interactive, or as a
        /// log line otherwise. needDebugPrint is set for the duration and reset before each return.
        /// </summary>
        private void autoTest(bool interactive)
        {           
            needDebugPrint = true;
            // The window is hidden while getScreen runs and shown again right after, so it is not
            // visible during the capture.
            this.Hide();
            getScreen();
            this.Show();
            Log($"autoTest interactive: {interactive}");
            // A zero-width screenshot stops the test before any recognizer is called.
            if (screenshot.Width == 0)
            {
                if (interactive)
                {
                    System.Windows.Forms.MessageBox.Show("Входное изображение имеет нулевую ширину. Возможно проблема внутренних алгоритмов, обратитесь к разработчику.", "Информация");
                }
                else
                {
                    Log($"autoTest Входное изображение имеет нулевую ширину. Возможно проблема внутренних алгоритмов, обратитесь к разработчику.");
                }
                
                needDebugPrint = false;
                return;
            }

            try
            {
                string ocrText = "";

                // Each mode passes its own colour string to its recognizer. The remote or local
                // choice follows isRemoteOcr. A mode with no case here leaves ocrText empty, which
                // the check below reports as no field found.
                switch (mode)
                {
                        case MARKETPLACE_MODE.WILDBERRIES_NPOS:
                            if (isRemoteOcr)
                            {
                                ocrText = ocrFromBitmapWildberriesNPOSRemote(ref screenshot, "#000000");
                            }
                            else
                            {
                                ocrText = ocrFromBitmapWildberriesNPOS(ref screenshot, "#000000");
                            }
                            break;
                        case MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS:
                            if (isRemoteOcr)
                            {
                                ocrText = ocrFromBitmapWildberriesNPOSPlusRemote(ref screenshot, "#8f46db", false);
                            }
                            else
                            {
                                ocrText = ocrFromBitmapWildberriesNPOSPlus(ref screenshot, "#8f46db");
                            }
                            break;
                        case MARKETPLACE_MODE.WILDBERRIES_DESKTOP:
                            if (isRemoteOcr)
                            {
                                ocrText = ocrFromBitmapWildberriesDesktopRemote(ref screenshot, "#EFF1F4");
                            }
                            else
                            {
                                ocrText = ocrFromBitmapWildberriesDesktop(ref screenshot, "#EFF1F4");
                            }
                            break;                            
                        case MARKETPLACE_MODE.OZON:
                            if (isRemoteOcr)
                            {
                                ocrText = ocrFromBitmapOzonRemote(ref screenshot, "#CDDCE0");
                            }
                            else
                            {
                                ocrText = ocrFromBitmapOzon(ref screenshot, "#CDDCE0");
                            }
                            break;
                        case MARKETPLACE_MODE.YANDEX:
                            if (isRemoteOcr)
                            {
                                ocrText = ocrFromBitmapYMRemote(ref screenshot, "#FFCC00", false);
                            }
                            else
                            {
                                ocrText = ocrFromBitmapYM(ref screenshot, "#FFCC00", false);
                            }
                            break;
                        case MARKETPLACE_MODE.YANDEX_PARTNER:
                            if (isRemoteOcr)
                            {
                                ocrText = ocrFromBitmapYMPartnerRemote(ref screenshot, "#209a6c", false);
                            }
                            else
                            {
                                ocrText = ocrFromBitmapYMPartner(ref screenshot, "#209a6c", false);
                            }
                            break;
                }
                // An empty result or the text "0" both count as nothing recognized. textTicketLast
                // and the preview keep their old values in that case.
                if (ocrText == "" || ocrText == "0") 
                {
                    if (interactive)
                    {
                        System.Windows.Forms.MessageBox.Show("Поле с кодом не обнаружено", "Информация");
                    }
                    else
                    {
                        Log($"autoTest Поле с кодом не обнаружено");
                    }

                    needDebugPrint = false;
                    return;
                }
                // A recognized number becomes the last ticket, which printLast and the size-change
                // preview use.
                textTicketLast = ocrText;
                
                previewImage(ocrText);

                if (interactive)
                {
                    System.Windows.Forms.MessageBox.Show("Обнаружен номер ячейки " + textTicketLast, "Информация");
                }
                else
                {
                    Log($"autoTest Обнаружен номер ячейки {textTicketLast}");
                }
            }
            catch (Exception ex)
            {
                if (interactive)
                {
                    System.Windows.Forms.MessageBox.Show(traceException(ex));
                }
                else
                {
                    Log($"autoTest " + traceException(ex));
                }
            }
            needDebugPrint = false;
        }

        /// <summary>
        /// The test is blocked while automatic recognition runs (flagRun true). A notification is
        /// shown instead, and autoTest is never called in that state.
        /// </summary>
        private void button_testAutoFind_Click_1(object sender, RoutedEventArgs e)
        {
            if (flagRun)
            {
                ShowNotification("Уведомление \"Моя ячейка\"",
                    "Для теста необходимо сначала отключить автоматическое распознавание ячеек",
                    NotificationType.Information);
                return;
            }
            autoTest(true);

        }

        /// <summary>
        /// Stores the chosen size as text, saves it under the Size key and shows it on the info
        /// panel. It then redraws both the last-ticket preview and the barcode preview at the new
        /// size.
        /// </summary>
        private void comboBox_size_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var selectedItem = (sender as ComboBox).SelectedItem;
            size = selectedItem.ToString();
            saveSettings("Size", size);
            textBlock_sizeEtiketka.Text = size; // обновим текст в блоке информационного окна
            previewImage(textTicketLast);
            regenerateBarCodePreview();
        }

        /// <summary>
        /// Uses the selected printer's display text as the printer name. The same name is later
        /// assigned to PrinterSettings.PrinterName when printing.
        /// </summary>
        private void comboBox_printer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var selectedItem = (sender as ComboBox).SelectedItem;
            currentPrinter = selectedItem.ToString();
            textBlock_printer.Text = currentPrinter; // обновим текст в блоке информационного окна
            saveSettings("Printer", currentPrinter);
        }

        private void regenerateBarCodePreview()
        {
            // readConfig задаёт размер, тип кода и смещения до FormLoaded; пустое поле данных
            // ZXing не кодирует (как и в textBox_shtrihData_TextChanged, его не трогаем).
            if (!FormLoaded || textBox_shtrihData.Text.Length == 0)
                return;
            // Index 0 of the code-type list is the linear barcode branch. Data of 14 or more
            // characters, for example "12345678901234", only triggers a warning, and the barcode
            // is still generated.
            if(point.comboBox_typeShtrih.SelectedIndex == 0 && textBox_shtrihData.Text.Length>= 14){
                System.Windows.MessageBox.Show("При таком количестве символов в ШК  после печати он может быть не читабельным для сканеров, рекомендуем использовать генератор QR");
            }
            // prepareSize runs before generation so the preview uses the current size settings.
            // The bitmap is requested at 300 by 300 and is then shown by previewBarCode.
            prepareSize();
            barcodeBitmap = GenerateCode128Barcode(textBox_shtrihData.Text, 300, 300);
            previewBarCode();
        }

        /// <summary>
        /// Empty data only moves focus to the text box. Otherwise the shared regenerate path builds
        /// the preview.
        /// </summary>
        private void button_generateShtrih_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_shtrihData.Text.Length == 0)
            {
                textBox_shtrihData.Focus();
                return;
            }
            regenerateBarCodePreview();
        }
        
        /// <summary>
        /// Prints one barcode or QR label. Missing data returns early. A bitmap is generated only
        /// if none exists yet. The printer must be online and labelDecrement must succeed before
        /// anything is sent to the printer.
        /// </summary>
        private async void button_printShtrih_Click(object sender, RoutedEventArgs e)
        {
            if (textBox_shtrihData.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("Отсутствуют данные для кодирования");
                textBox_shtrihData.Focus();
                return;
            }
            
            if (point.barcodeBitmap == null)
            {
                prepareSize();
                barcodeBitmap = GenerateCode128Barcode(textBox_shtrihData.Text, 300, 300);
                previewBarCode();
            }
            // prepareSize runs again even when a bitmap already exists, so the label size fields
            // used in the PrintPage handler below match the current settings.
            prepareSize();

            // The printer check comes before labelDecrement, so an offline printer stops the print
            // before labelDecrement is called.
            if (!checkPrinterOnline(currentPrinter))
            {
                return;
            }
            if (!await labelDecrement())
            {
                return;
            }
            

            PrintDocument printDocument = new PrintDocument();
            // Page units are set to millimetres, so every size and offset below is in millimetres.
            // The bitmap is scaled to keep its aspect ratio within the label minus
            // leftRightOtstupBarCode in each direction.
            printDocument.PrintPage += (senders, ev) =>
            {
                ev.Graphics.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
                ev.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                int inputWidth = barcodeBitmap.Width;
                int inputHeight = barcodeBitmap.Height;
                int outputWidth = 0;
                int outputHeight = 0;

                double relation = (double)inputWidth / inputHeight;
                
                int maxWidth = widthTicket-leftRightOtstupBarCode;
                int maxHeight = heightTicket-leftRightOtstupBarCode;

                // Example: a 300 by 300 bitmap (relation 1.0) on a 58 by 40 label with an offset
                // of 4 gives a 54 by 36 box. Since 1.0 is not above 1.5, a QR code (index 1) is
                // drawn 36 by 36. A barcode (index 0) is drawn 52 by 36, stretched to the box
                // width minus 2.
                if (relation > (double)maxWidth / maxHeight)
                {
                    // ширина является ограничивающим фактором
                    outputWidth = maxWidth;
                    // Here the bitmap is wider than the box. Width is fixed to the box, and height
                    // is derived by integer truncation, for example a relation of 2.0 with a 54 mm
                    // box gives 27 mm.
                    outputHeight = (int)(maxWidth / relation);
                } 
                else if (point.comboBox_typeShtrih.SelectedIndex == 1) // для QR кода сторона должна составлять квадрат самолучшим видом
                {
                    // высота является ограничивающим фактором
                    outputWidth = (int)(maxHeight * relation);
                    outputHeight = maxHeight;
                }
                else
                {
                    outputWidth = maxWidth-2;
                    outputHeight = maxHeight;
                }

                if( point.comboBox_typeShtrih.SelectedIndex == 0){
                    // Horizontal position centres the image on the full label width plus
                    // leftMarginBarCode. In the example above the QR code starts 11 mm from that
                    // margin, since (58 - 36) / 2 = 11. topMarginBarCode sets the vertical
                    // position.
                    ev.Graphics.DrawImage(point.barcodeBitmap, point.leftMarginBarCode + (widthTicket - outputWidth) / 2,point.topMarginBarCode,outputWidth, outputHeight);
                    } else {
                    ev.Graphics.DrawImage(point.barcodeBitmap, point.leftMarginBarCode + (widthTicket - outputWidth) / 2,point.topMarginBarCode, outputWidth, outputHeight);
                    }
            };

            PrinterSettings printerSettings = new PrinterSettings();

            printerSettings.PrinterName = currentPrinter;
            
            printDocument.PrinterSettings = printerSettings;
            printDocument.PrintController = new StandardPrintController(); // иначе будет печатать два экземпляра за раз
            printDocument.Print();
        }

        /// <summary>
        /// Parses the selected item's text as an integer font size. If barcode data is present, the
        /// preview is rebuilt by calling the generate-button handler, and then the size is saved.
        /// </summary>
        private void comboBox_fontSizeShtrih_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox selectItem = (sender as System.Windows.Controls.ComboBox);
            var selectedItem = selectItem.SelectedItem;
            fontSize = Convert.ToInt32(selectedItem.ToString());

            if (textBox_shtrihData.Text.Length > 0)
            {
                button_generateShtrih_Click(button_generateShtrih, new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            
            saveSettings("fontSize", fontSize.ToString());
        }

        /// <summary>
        /// Prints every number from begin to end inclusive, for example 5 to 7 prints 5, 6 and 7.
        /// Non-numeric, empty or out-of-range input is caught and reported, and a begin larger than
        /// end is refused.
        /// </summary>
        private async void button_printManyNumeric_Click(object sender, RoutedEventArgs e)
        {
            int number_begin = 0;
            int number_end = 0;
            try
            {
                number_begin = Convert.ToInt32(textBox_numberBegin.Text);
                number_end = Convert.ToInt32(textBox_numberEnd.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("В поля последовательность можно вводить только числовые значения");
                return;
            }
            
            if (number_begin > number_end)
            {
                System.Windows.MessageBox.Show("Последовательность ячеек должна быть указана в порядке возрастания.");
                return;
            }

            // The underline field is cleared for the whole run and set back to true at the end.
            // Whether each label is underlined comes from the checkbox value passed to print.
            underline = false;

            // одну надо напечатать
            if (number_end == number_begin)
            {
                print(number_begin.ToString(), false, true, checkBox_needUnderlineNumeration.IsChecked == true);
                underline = true;
                return;
            }

            // The loop awaits between prints, so the UI stays responsive and underline remains
            // false for the whole sequence.
            for (int i = number_begin; i <= number_end; i++)
            {
                print(i.ToString(), false, true, checkBox_needUnderlineNumeration.IsChecked == true);
                await Task.Delay(200); // при проведении массовых тестов, принтер не успевал напечатать и вылетал
            }

            underline = true;
        }
        
        /// <summary>
        /// Prints the typed text as-is, without the numeric check used for ranges, with underline
        /// cleared only around the single print call.
        /// </summary>
        private void button_printOneNumeric_Click(object sender, RoutedEventArgs e)
        {
            underline = false;
            print(textBox_numberData.Text, false, true, checkBox_needUnderlineNumeration.IsChecked == true);
            underline = true;
        }

        /// <summary>
        /// Toggles the settings panel. While a tutorial runs, it also moves the tutorial on. In
        /// stage MAIN it locks both toggle buttons, sets stage SETTINGS and advances to the first
        /// settings step. In stage AFTER_SETTINGS it replaces the step list with the work-panel
        /// tour and starts it.
        /// </summary>
        private void button_settings_Click(object sender, RoutedEventArgs e)
        {
            if (grid_settingsPage.Visibility==Visibility.Visible)
            {
                grid_settingsPage.Visibility = Visibility.Collapsed;
                grid_settingsPage.UpdateLayout();
            }
            else
            {
                grid_settingsPage.Visibility = Visibility.Visible;
                grid_settingsPage.UpdateLayout();
            }

            if(_tutorialService.inProcessTutorial && currentStageTutoial == TUTORIAL_STAGE.MAIN)
            {
                button_settings.IsEnabled = false;
                button_settingsClose.IsEnabled = false;
                currentStageTutoial = TUTORIAL_STAGE.SETTINGS;
            _tutorialService.nextStep();
            }
            // The first branch has already changed the stage to SETTINGS, so a single click can
            // never run both branches. This one needs tutorialStepSettingsComplete to have set
            // AFTER_SETTINGS first.
            if(_tutorialService.inProcessTutorial && currentStageTutoial == TUTORIAL_STAGE.AFTER_SETTINGS)
            {
                _tutorialService.ClearStep();
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "Это панель основных возможностей программы",
                    needNextButton = true,
                    TargetElement = border_Work,
                });
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "С помощью данного элемента выбора числа мы можем управлять горизонтальным смещением печати, включая отрицательных значения",
                    needNextButton = true,
                    TargetElement = numericCorrectGorisontal_auto,
                    needPrevButton = true,
                });
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "С помощью данного элемента выбора числа мы можем управлять вертикальным смещением печати, включая отрицательных значения",
                    needNextButton = true,
                    TargetElement = numericCorrectVertical_auto,
                    needPrevButton = true,
                });
                  _tutorialService.AddStep(new TutorialStep
                {
                    Description = "Данная кнопка позволяет вам отправить отчет об ошибке, вызывая окно с выбором типа отчета, а так же содержит полезные советы по устранению типичных неисправностей",
                    needNextButton = true,
                    TargetElement = button_sendAnaliticData,
                    needPrevButton = true,
                });
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "На этом холсте вы сможете увидеть примерное отображение печати с учетом смещений, а так же увидеть последнее распознанный номер",
                    needNextButton = true,
                    TargetElement = border_previewPrintAuto,
                    needPrevButton = true,
                });
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "А эта кнопка позволяет включить автоматическое распознавание номеров ячеек. При включенном же состоянии на её месте будет кнопка остановки автоматического распознавания. Настоятельно рекомендуется при окончании/перерыве приёмки останавливать автоматическое распознавание, чтобы не было ложных срабатываний и излишней траты этикеток.",
                    needNextButton = true,
                    TargetElement = button_Start,
                    needPrevButton = true,
                });
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "Данная же кнопка отвечает за печать последнего распознанного числа. Это необходимо, если у вас два раза подряд попадается один и тот же номер ячейки или возникла необходимость. Для повторной печати достаточно её нажать. Из-за ограничений условий маркетплейсов программа не может определить, был ли это новый номер или остался старый, поэтому реализован такой функционал.",
                    needNextButton = true,
                    TargetElement = button_printLast,
                    needPrevButton = true,
                });
                // завершающий шаг
                _tutorialService.AddStep(new TutorialStep
                {
                    Description = "Обучение завершено!\nБлагодарим вас за интерес к программе и хотим пожелать вам успехов и процветания.",
                    needNextButton = true,
                    TargetElement = null,
                    OnStepCompleted = tutorialStepSettingsBegin,
                    needPrevButton = true,
                });
                // The settings button stays locked during the work-panel tour. The final step's
                // OnStepCompleted (tutorialStepSettingsBegin) unlocks it again.
                button_settings.IsEnabled = false;
                
                _tutorialService.StartTutorial();
            }
            

        }

        /// <summary>
        /// The close button reuses the settings toggle, so it also closes the panel and drives the
        /// same tutorial stage checks.
        /// </summary>
        private void button_settingsClose_Click(object sender, RoutedEventArgs e)
        {
            button_settings_Click(sender, e);
        }
    }
}
