/*
 * Handles the main window's UI events and the label accounting that gates each print.
 * labelDecrement is called once per print. It checks the tamper block and connectivity
 * (testInternet). Online, it registers labels with the server through label_registry. Offline, it
 * counts labels in dataSafe and saves them with saveSafeDict, and resendLabel sends that count
 * after the next login in button_pvzChangeOk_Click. These paths share label_printed,
 * label_available, label_available_last_online, timeLastPrint, flagIsOffline and dataSafe, with
 * mutex guarding the label text updates. Marketplace clicks go through updateMarketplaceChange to
 * updateMarketplaceImage, and most settings controls persist their value with saveSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Media;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Notification.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tesseract;
using System.Runtime.Remoting.Messaging;
using System.Management;
using Application = System.Windows.Application;

using System.Threading.Tasks;


namespace Ixnetix
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>


    public partial class MainWindow : Window
    {

        //---------------------------------- Обработка событий ---------------------------------------------------
        private void NumericUpDownDouble_timeoutAuto_ValueChanged(object sender, EventArgs e)
        {
            // Rounds to one decimal place, so 1.26 becomes 1.3. Values above 2 or below 0.8 only
            // raise a notice; the else makes at most one notice appear, and the value is still
            // used and saved.
            interval = Math.Round(numericUpDownDouble_timeoutAuto.Value, 1);
            if (interval > 2)
            {
                ShowNotification("Уведомление \"Моя ячейка\"", "Установка частоты поиска - дольше уже вечность.", NotificationType.Information);
            }
            else
            if (interval < 0.8)
            {
                ShowNotification("Уведомление \"Моя ячейка\"", "Установка частоты поиска - не рекомендуется значение меньше 0.8, возможно зависание программы на слабых компьютерах.", NotificationType.Information);
            }
            // Saved on every change, including values that triggered a warning above.
            saveSettings("Interval", interval.ToString());
        }

        // Отправить данные о неточности //
        private void button_sendAnaliticData_Click(object sender, RoutedEventArgs e)
        {
            // A report cannot be made while auto-recognition is running; the user gets a notice
            // and nothing else happens.
            if (flagRun)
            {
                ShowNotification("Уведомление \"Моя ячейка\"", "Для отправки данных об ошибке необходимо сначала отключить автоматическое распознавание ячеек", NotificationType.Information);
                return;
            }

            // The window is hidden before getScreen and shown again afterwards, so the screenshot
            // field passed to the report form is captured while this window is hidden.
            this.Hide();
            autoTest(false);
            getScreen();
            this.Show();

            // The report form receives the current mode, ids, username and the screenshot just
            // captured.
            FormSendReport sendReportForm = new FormSendReport(mode, pvz_id, username, user_pvz_id, screenshot);
            sendReportForm.Owner = this;
            sendReportForm.ShowDialog();
            // ShowDialog blocks until the form closes; only a true DialogResult shows the success
            // panel, while false or null shows nothing.
            if (sendReportForm.DialogResult.HasValue && sendReportForm.DialogResult.Value)
            {
                // обработать успех
                grid_messageSend.Visibility = Visibility.Visible;
            }
        }
        //-------------------------------------------------------------------------
        private void button_MessageBoxClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides the error panel that showErrorAndLinkToCabinet makes visible.
            grid_messageError.Visibility = Visibility.Collapsed;
        }
        //-------------------------------------------------------------------------
        private void label_linkCabinet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the cabinet page through the shell's default browser; a failure is only
                // written to the console.
                Process.Start("https://cabinet.example/login");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ошибка при открытии страницы: " + ex.Message);
            }
        }
        //-------------------------------------------------------------------------
        private void button_MessageSendClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides the success panel shown after a report is sent.
            grid_messageSend.Visibility = Visibility.Collapsed;
        }

        //*-------------------------------------------------------------
        void showErrorAndLinkToCabinet(string title,  string descript)
        {
            // This is the common error display: it only fills the panel, shows it and logs. It
            // stops nothing, so callers must return or turn off auto mode themselves.
            textBox_error.Text = title;
            textBox_errorDescript.Text = descript;
            grid_messageError.Visibility = Visibility.Visible;
            Log("Окно с сообщением " + title + " : " + descript);
        }
        long getUtc()
        {
            // Returns whole seconds since the Unix epoch; a moment 100 seconds after the epoch
            // gives 100. These values feed timeLastPrint and IsNextDay.
            DateTime now = DateTime.UtcNow;

            // Преобразуем DateTime в DateTimeOffset
            DateTimeOffset dateTimeOffset = new DateTimeOffset(now);

            // Получаем количество секунд Unix-времени
            long unixTime = dateTimeOffset.ToUnixTimeSeconds();

            return unixTime;
        }

        /// <summary>
        /// Reports online only if both hosts answer a ping within 500 ms each. The first failure
        /// returns false without trying the second, so the caller can block for about one second.
        /// Any exception, such as a name lookup failure, counts as offline.
        /// </summary>
        bool testInternet()
        {
            string host = "google.com";
            using (Ping ping = new Ping())
            {
                try
                {
                    var reply = ping.Send(host, 500);
                    if (reply.Status != IPStatus.Success)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            // This host is reached only after the first ping succeeded; its result decides the
            // answer.
            host = "cabinet.example";
            using (Ping ping = new Ping())
            {
                try
                {
                    var reply = ping.Send(host, 500);
                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the offline label count kept in label_printed once a session is online again. It
        /// is async void, so callers cannot await it, and nothing happens when the count is 0.
        /// </summary>
        async void resendLabel()
        {
            if (label_printed != 0)
            {
                DateTime now = DateTime.UtcNow;
                // The date is formatted from UTC with milliseconds and a literal Z suffix.
                string s = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                var jsonObject = new
                {
                    id = pvz_id,
                    cost = label_printed,
                    date = s
                };

                string json = JsonConvert.SerializeObject(jsonObject);
                try
                {
                    // A non-empty transport error ends the process with code 1. The offline keys
                    // in dataSafe are removed only on success, so they remain after an exit here.
                    var (response, error, statusCode) = await SendRequestBasicAuthorize("POST", "label-registry", "", json);
                    if (error.Length != 0)
                    {
                        ShowNotification("Уведомление \"Моя ячейка\"", "Ошибка при передаче данных серверу, приложение будет закрыто. ", NotificationType.Information);
                        System.Environment.Exit(1);
                        return;
                    }
                    else
                    {
                        // JObject.Parse throws on a body that is not JSON; that case reaches the
                        // catch below, which closes the window instead of exiting.
                        JObject json_o = JObject.Parse(response);
                        if (json_o.ContainsKey("error"))
                        {
                            Log("resendLabel Json error " + response);
                            ShowNotification("Уведомление \"Моя ячейка\"", "Ошибка при передаче данных серверу, приложение будет закрыто. ", NotificationType.Information);
                            System.Environment.Exit(1);
                            return;
                        }
                        else
                        {
                            // On success the server's available_label becomes the shown balance.
                            // Then the offline count, offline flag and the saved dataSafe keys are
                            // all cleared, and timeLastPrint returns to -1, meaning no offline
                            // print is pending.
                            updateLabelAvailable(json_o["available_label"].ToString());
                            label_printed = 0;
                            flagIsOffline = false;
                            dataSafe.Remove("label_printed");
                            dataSafe.Remove("timeLastPrint");
                            saveSafeDict();
                            timeLastPrint = -1;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception path closes the window rather than calling Environment.Exit.
                    ShowNotification("Уведомление \"Моя ячейка\"", "Ошибка при передаче данных серверу, приложение будет закрыто. Exception: " + e.Message, NotificationType.Information);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Posts label_printed as cost and returns a ResultFunction for labelDecrement. ERROR means
        /// the NetworkError status, an empty body, unparsable JSON or a server error object. OK
        /// means the balance was updated. EXCEPTION means the request threw, which also turns on
        /// offline mode.
        /// </summary>
        async Task<ResultFunction> label_registry()
        {
            DateTime now = DateTime.UtcNow;
            string s = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            var jsonObject = new
            {
                id = pvz_id,
                cost = label_printed,
                date = s
            };

            string json = JsonConvert.SerializeObject(jsonObject);
            try
            {
                var (response, error, statusCode) = await SendRequestBasicAuthorize("POST", "label-registry", "", json);
                // A status equal to NetworkError is reported with the shared
                // NetworkErrorDescription text.
                if (statusCode == NetworkError)
                {
                    return new ResultFunction(RESULT_NET.ERROR, NetworkErrorDescription);
                }
                // An empty body is treated the same as a network failure.
                if (response.Length == 0)
                {
                    return new ResultFunction(RESULT_NET.ERROR, NetworkErrorDescription);
                }
                JObject json_o;
                try
                {
                    json_o = JObject.Parse(response);
                }
                catch (JsonReaderException)
                {
                    return new ResultFunction(RESULT_NET.ERROR, NetworkErrorDescription);
                }

                if (json_o.ContainsKey("error"))
                {
                    Log("label_registry Json error " + response);
                    // The message comes from error.message. If that path is absent or error is not
                    // an object, the lookup throws; the outer catch then reports EXCEPTION and
                    // switches to offline mode.
                    return new ResultFunction(RESULT_NET.ERROR, json_o["error"]["message"].ToString());
                }
                else
                {
                    // The server's new balance is shown and label_printed is reset, so the next
                    // registration starts from 0.
                    updateLabelAvailable(json_o["available_label"].ToString());
                    label_printed = 0;
                    return new ResultFunction(RESULT_NET.OK, "");
                }
            }
            catch (Exception e)
            {
                // есть вероятность, что запрос будет получен сервером без обработки и долгие секунды эквайринг сервера будет висеть
                // попросим активировать оффлай режим
                if (flagRun)
                {
                    // After auto mode is stopped, the panel is shown and flagIsOffline is set, so
                    // labelDecrement takes the offline path on its next call.
                    OnOff();// выключить приложение
                }
                showErrorAndLinkToCabinet("Сбой сетевого соединения, переход в оффлайн режим", "Программа продолжит работу, по восстановлении соединения информация будет сброшена на сервер.");
                flagIsOffline = true;
                return new ResultFunction(RESULT_NET.EXCEPTION, e.Message);
            }
        }

        /// <summary>
        /// The mutex keeps this update from interleaving with updateLabelAvailable.
        /// Dispatcher.Invoke runs the text change on the UI thread and waits for it, and finally
        /// releases the mutex even when the update fails.
        /// </summary>
        void updateLabelPrinted()
        {
            mutex.WaitOne();
            try
            {

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    textBlock_printedEtiketka.Text = String.Format("Распечатано: {0}", label_printedCount);
                }));

            }
            catch (Exception e)
            {
                showErrorAndLinkToCabinet("Ошибка", String.Format("Произошла ошибка во время работы программы (обновление этикеток). Label value: {0} Exception: {1}", label_printedCount, e.Message));
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        void updateLabelAvailable(string labelAvailableString)
        {
            mutex.WaitOne();
            try
            {
                // Convert.ToInt32 returns 0 for a null string and throws for text like "abc". In
                // that case the error panel is shown and label_available keeps its old value.
                label_available = Convert.ToInt32(labelAvailableString);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    textBlock_etiketka.Text = String.Format("Этикеток: {0}", label_available);
                }));

            }
            catch (Exception e)
            {
                showErrorAndLinkToCabinet("Ошибка", "Произошла ошибка во время работы программы (обновление этикеток). Label value: " + labelAvailableString + " Exception: " + e.Message);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Decides whether one print may go ahead and returns true if so. It checks in this order:
        /// the tamper block, a reconnect attempt when offline, the online registration path, then
        /// the offline counting path.
        /// </summary>
        private async Task<bool> labelDecrement()
        {
            if (permanentBlock)
            {
                showErrorAndLinkToCabinet("Обнаружено вмешательство в память программы", "Работа программы приостановлена");
                return false;
            }
            // Offline mode ends only when both ping targets answer.
            if (flagIsOffline)
            {
                if (testInternet())
                {
                    flagIsOffline = false;
                }
            }
            if (!flagIsOffline)
            {
                // An empty balance refuses the print only when the ping succeeds. If the balance
                // is 0 and the ping fails, the code still goes on to register with the server.
                if ((label_available <= 0) && testInternet())
                {
                    if (flagRun)
                    {
                        OnOff();// выключить приложение
                    }
                    showErrorAndLinkToCabinet("Недостаточно этикеток для печати", "Пополните баланс ПВЗ для продолжения работы в личном кабинете");
                    return false;
                }
                // A count left from offline printing is kept as it is, so the registry call
                // reports the whole batch. Otherwise exactly one label is registered.
                if (label_printed == 0)
                {
                    label_printed = 1;
                }
                var result = await label_registry();

                // Only an OK result adds to the session counter shown as printed.
                if (result.result == RESULT_NET.OK)
                {
                    label_printedCount++;
                    updateLabelPrinted();
                    return true;
                }
                else
                if (result.result == RESULT_NET.ERROR)
                {
                    // ошибка ответа, отключаем печать
                    {
                        if (flagRun)
                        {
                            OnOff();// выключить приложение
                        }
                    }
                    showErrorAndLinkToCabinet("Ошибка", result.info ?? "");
                    return false;
                }
                else
                if (result.result == RESULT_NET.EXCEPTION)
                {
                    // The print that hit the exception is refused. The current balance becomes the
                    // base for offline display, and the next call takes the offline branch.
                    showErrorAndLinkToCabinet("Сбой сетевого соединения, переход в оффлайн режим", "Вам будет начислено 100 временных этикеток, программа продолжит работу, по восстановлении соединения информация о потраченных этикетках будет передана на сервер. Exception: " + result.info);
                    label_available_last_online = label_available;
                    flagIsOffline = true;
                    return false;
                }
                else
                {
                    label_printedCount++;
                    updateLabelPrinted();
                }
                return true;
            }
            else
            {
                // timeLastPrint is set by the first offline print and then kept. It can also be
                // restored from dataSafe at login, so the day limit spans restarts.
                if (timeLastPrint == -1)
                {
                    timeLastPrint = getUtc();
                }
                long timeNow = getUtc();
                // Offline printing is limited to the UTC day of the first offline print. A first
                // print at 23:50 UTC followed by a call at 00:05 UTC the next day is blocked.
                if (IsNextDay(timeLastPrint))
                {
                    if (flagRun)
                    {
                        OnOff();// выключить приложение
                    }
                    showErrorAndLinkToCabinet("Необходима диагностика интернет соединения", "Необходима диагностика интернет соединения, программа будет заблокирована до восстановления связи с сервером.");
                    return false;
                }
                // The offline count grows by one per print. With a max_label_printed value of 100,
                // the 101st offline print raises the notice and closes the window.
                label_printed++;
                if (label_printed > max_label_printed.Value)
                {
                    ShowNotification("Уведомление \"Моя ячейка\"", "Вы потратили все доступные этикетки в оффлайн режиме, программа будет закрыта.", NotificationType.Information);
                    this.Close();
                }
                // The shown balance is the last online balance minus the offline count; 40 and 3
                // give 37.
                updateLabelAvailable((label_available_last_online - label_printed).ToString());

                // Both values are saved so that after a restart the login handler can restore them
                // and resendLabel can report them.
                dataSafe["timeLastPrint"] = timeLastPrint.ToString();
                dataSafe["label_printed"] = label_printed.ToString();
                saveSafeDict();
                return true;
            }
        }


        /// <summary>
        /// Returns true when today's UTC date is at least one calendar day after the UTC date of
        /// utcTime. Time of day is ignored, so 23:59 and 00:00 on the next day already differ by
        /// one. The version attributes read here are only written to the console and do not affect
        /// the result.
        /// </summary>
        bool IsNextDay(long utcTime)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Получение версии сборки
            Version version = assembly.GetName().Version;

            // Получение дополнительных атрибутов сборки
            var fileVersionAttribute = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)
                                               as AssemblyFileVersionAttribute[];
            var informationalVersionAttribute = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                                                   as AssemblyInformationalVersionAttribute[];

            // Отображение версии файла
            if (fileVersionAttribute != null && fileVersionAttribute.Length > 0)
            {
                Console.WriteLine("File Version: " + fileVersionAttribute[0].Version);
            }

            // Отображение информационной версии
            if (informationalVersionAttribute != null && informationalVersionAttribute.Length > 0)
            {
                Console.WriteLine("Informational Version: " + informationalVersionAttribute[0].InformationalVersion);
            }
            DateTime dateTimeUtc = DateTimeOffset.FromUnixTimeSeconds(utcTime).UtcDateTime;

            DateTime currentDate = DateTime.UtcNow.Date;

            TimeSpan timeDifference = currentDate - dateTimeUtc.Date;

            // Если дата сменилась, считаем, что перешли на следующий день
            if (timeDifference.Days >= 1)
            {
                return true; // Перешли на следующий день
            }

            return false; // Тот же день
        }
        /// <summary>
        /// Unlike IsNextDay, this compares dates in local time: the stored UTC instant is converted
        /// to local time before its date is checked against today's local date.
        /// </summary>
        bool IsCurrentDay(long utcTime)
        {
            DateTime dateTimeUtc = DateTimeOffset.FromUnixTimeSeconds(utcTime).UtcDateTime;
            DateTime currentDate = DateTime.Now.Date;

            DateTime dateValue = dateTimeUtc.ToLocalTime();
            if (dateValue.Date == currentDate)
            {
                return true; // Тот же день
            }
            return false;
        }

        /// <summary>
        /// The dictionary is serialized to JSON, AES-encrypted with EncryptionKey and written over
        /// the file. Any failure is only logged, so the file keeps its previous content.
        /// </summary>
        public void EncryptAndSaveDictionary(Dictionary<string, string> dictionary, string filePath)
        {
            try
            {
                string json = JsonConvert.SerializeObject(dictionary);
                byte[] encrypted = EncryptStringToBytes_Aes(json, EncryptionKey);
                System.IO.File.WriteAllBytes(filePath, encrypted);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns an empty dictionary when the file is missing, unreadable or cannot be decrypted,
        /// since the catch leaves the initial value in place.
        /// </summary>
        public Dictionary<string, string> DecryptDictionaryFromFile(string filePath)
        {
            var dictionary = new Dictionary<string, string>();
            try
            {
                byte[] encrypted = System.IO.File.ReadAllBytes(filePath);
                string decrypted = DecryptStringFromBytes_Aes(encrypted, EncryptionKey);
                dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(decrypted);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            return dictionary;
        }

        /// <summary>
        /// The key is the UTF-8 bytes of the string, so it must be 16, 24 or 32 bytes long or the
        /// Key setter throws. The IV is built the same way here and in DecryptStringFromBytes_Aes,
        /// and decryption depends on the two matching. Mode and padding are the Aes defaults.
        /// </summary>
        private byte[] EncryptStringToBytes_Aes(string plainText, string Key)
        {
            byte[] encrypted;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(Key);
                aesAlg.IV = new byte[16]; // Инициализационный вектор (IV), можно также сгенерировать случайный IV
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // ToArray runs after the StreamWriter is disposed, which flushes it and
                        // closes the CryptoStream so the final padded block is written.
                        // MemoryStream.ToArray still works on a closed stream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        private string DecryptStringFromBytes_Aes(byte[] cipherText, string Key)
        {
            string plaintext = null;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(Key);
                aesAlg.IV = new byte[16];
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // A wrong key or damaged bytes make the final padding check throw
                            // here. DecryptDictionaryFromFile catches that.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
        /// <summary>
        /// Any char code above 127 counts, so "AB1" gives false and a Cyrillic letter gives true.
        /// An empty string gives false.
        /// </summary>
        private bool HasNonAsciiCharacters(string input)
        {
            foreach (char c in input)
            {
                if (c > 127) // ASCII символы заканчиваются на символе с кодом 127
                {
                    return true; // Нашли символ, который не является ASCII
                }
            }
            return false; // Все символы ASCII
        }

        //-------------------------------------------------------------------------
        private void textBox_shtrihData_TextChanged(object sender, TextChangedEventArgs e)
        {
            // FormLoaded keeps text set during window loading from triggering checks or previews.
            if (FormLoaded)
            {
                TextBox textBox = sender as TextBox;
                string shtrihCode = textBox.Text;
                // Empty text only returns focus to the field and skips the preview.
                if (shtrihCode.Length == 0)
                {
                    textBox_shtrihData.Focus();
                    return;
                }
                const string Message_Box_Text = "Штрих код не поддерживает иные символы кроме ASII (английские буквы, цифры, символы). Используйте QR код.";
                // Selection index 0 of the barcode type box accepts ASCII only. Clearing the text
                // raises this handler again with empty text, which then takes the empty branch
                // above.
                if ((point.comboBox_typeShtrih.SelectedIndex == 0) && (HasNonAsciiCharacters(shtrihCode)))
                {
                    MessageBox.Show(Message_Box_Text);
                    textBox.Text = "";
                    return;
                }
                regenerateBarCodePreview();
            }
        }

        private void comboBox_typeShtrih_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen index is saved before the preview is rebuilt for the new type.
            saveSettings("comboBox_typeShtrih", (sender as ComboBox).SelectedIndex.ToString());
            regenerateBarCodePreview();
        }


        //-------------------------------------------------------------------------
        private void button_pvzChangeCancel_Click(object sender, RoutedEventArgs e)
        {
            grid_pvzChangePage.Visibility = Visibility.Collapsed;
        }

        //-------------------------------------------------------------------------
        private void button_pvzChangeOk_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the handler then does nothing.
            int index = listView_pvz.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            // The list index is used directly on observableCollectionPVZInformation, so the list
            // must show that collection in the same order.
            pvz_id = observableCollectionPVZInformation[index].Id;
            updateLabelAvailable(observableCollectionPVZInformation[index].AvailableLabel.ToString());
            // When remember is checked, the login and password are stored in dataSafe. Otherwise
            // login and pvz are removed and the password is blanked, and saveSafeDict persists
            // either result.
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
                if (dataSafe.ContainsKey("login"))
                {
                    dataSafe.Remove("login");
                }
                if (dataSafe.ContainsKey("pvz"))
                {
                    dataSafe.Remove("pvz");
                }
                dataSafe["password"] = "";
                saveSafeDict();
            }

            // An offline count saved by an earlier session is restored and resent. resendLabel is
            // not awaited, so the page switch below runs while the request is in flight.
            if (dataSafe.ContainsKey("label_printed"))
            {
                label_printed = int.Parse(dataSafe["label_printed"]);
                timeLastPrint = int.Parse(dataSafe["timeLastPrint"]);
                resendLabel();
            }

            grid_pvzChangePage.Visibility = Visibility.Collapsed;
            toWorkPage();
            // A balance under 500 shows a modal warning. The settings button, timer start and
            // tutorial wait until it is closed.
            if (label_available < 500)
            {
                Log("button_pvzChangeOk_Click prepend notification");
                MessageBoxNotification messageBoxNotification = new MessageBoxNotification("Информация ", "Запас этикеток к печати заканчивается, передайте руководителю чтобы пополнил меня, ваша Ячейка.");
                messageBoxNotification.Owner = this;
                Log("button_pvzChangeOk_Click show dialog");
                messageBoxNotification.ShowDialog();
                Log("button_pvzChangeOk_Click end dialog");
            }


            button_settings.Visibility = Visibility.Visible;
            timerUpdateEtiketka.Start();
            afterLoginSoloPvzTutorial();

        }

        /// <summary>
        /// Logs before and after the notification is shown. No expiration time is passed, and a
        /// system sound plays each time.
        /// </summary>
        private void ShowNotification(string title = "Уведомление \"Моя ячейка\"", string message = "", NotificationType type = NotificationType.Information)
        {
            Log(String.Format("ShowNotification {0} {1} {2}", title, message, type));
            var content = new NotificationContent
            {
                Title = title,
                Message = message,
                Type = type,
            };
            notificationManager.Show(content: content, expirationTime: null);
            SystemSounds.Asterisk.Play();
            Log(String.Format("ShowNotification {0} {1} {2} complete", title, message, type));
        }
        private void listView_pvz_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click acts only on a PVZInformation item and reuses the OK button's logic.
            if (listView_pvz.SelectedItem as PVZInformation != null)
            {
                button_pvzChangeOk_Click(button_pvzChangeOk, new RoutedEventArgs());
            }
        }

        private void toggleSwitch_Vozvrat_Click(object sender, RoutedEventArgs e)
        {
            regenerateBarCodePreview();
        }

        private void textBox_password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box starts the same login as the login button.
            if (e.Key == Key.Return)
            {
                button_login_Click(sender, new RoutedEventArgs());
            }
        }
        //*-------------------------------------------------------------
        private void radioButton_F4_Checked(object sender, RoutedEventArgs e)
        {
            // Re-selecting the current key returns early, so the setting is not saved again.
            // Otherwise the new key is saved and the radio buttons are synced; the F5, F6 and F9
            // handlers follow the same pattern.
            if (buttonStart == VK_F4)
            {
                return;
            }
            buttonStart = VK_F4;
            saveSettings("buttonStart", buttonStart.ToString());
            updateStateButtonStartRadioButton();
        }
        //*--------------------------------------------------------------------
        private void radioButton_F5_Checked(object sender, RoutedEventArgs e)
        {
            if (buttonStart == VK_F5)
            {
                return;
            }

            // F4 and F5 share the buttonStart setting, so choosing one replaces the other.
            buttonStart = VK_F5;
            saveSettings("buttonStart", buttonStart.ToString());
            updateStateButtonStartRadioButton();
        }
        //*--------------------------------------------------------------------
        private void button_WBNPOS_Click(object sender, RoutedEventArgs e)
        {

        }
        //*--------------------------------------------------------------------
        private void radioButton_F6_Checked(object sender, RoutedEventArgs e)
        {
            if (buttonPrintLast == VK_F6)
            {
                return;
            }
            // F6 and F9 share buttonPrintLast and are kept apart from the start key setting.
            buttonPrintLast = VK_F6;
            saveSettings("buttonPrintLast", buttonPrintLast.ToString());
            updateStateButtonPrintLastRadioButton();
        }
        //*--------------------------------------------------------------------

        private void radioButton_F9_Checked(object sender, RoutedEventArgs e)
        {
            if (buttonPrintLast == VK_F9)
            {
                return;
            }

            buttonPrintLast = VK_F9;
            saveSettings("buttonPrintLast", buttonPrintLast.ToString());
            updateStateButtonPrintLastRadioButton();
        }
        //*--------------------------------------------------------------------
        private void button_WBNDesktop_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Finds regions of the given corner colour in bitmap and keeps those larger than 5 pixels
        /// in both directions. The first region's width is stored and saved as WBDesktopCorrection.
        /// In interactive mode an OCR check follows. Returns false when no region is found or the
        /// OCR yields "" or "0".
        /// </summary>
        public bool calibrationWBDesktop(System.Drawing.Bitmap bitmap, bool interactive = true)
        {
            string WBDesktopCornerColor = "#EFF1F4";
            var ranges = getRangeWBDesktop(bitmap, System.Drawing.ColorTranslator.FromHtml(WBDesktopCornerColor), true);
            // Удалить области, которые не могут быть областью с номером ячейки
            List<RangeStruct> ranges_clear = new List<RangeStruct>();
            for (int i = 0; i < ranges.Count; i++)
            {
                // A region 4 by 40 pixels is dropped here, while a 6 by 6 one is kept.
                if ((ranges[i].x.length() > 5) && (ranges[i].y.length() > 5))
                {
                    ranges_clear.Add(ranges[i]);
                }
            }
            ranges.Clear();
            ranges = ranges_clear;
            Log(String.Format("calibrationWBDesktop get range complete, count {0}", ranges.Count));
            if (ranges.Count == 0)
            {
                if (interactive)
                {
                    MessageBox.Show("Поле с номером ячейки не найдено. Удостоверьтесь, что поле с номером ячейки ничего не закрывает и оно видно полностью.");
                }
                Log("calibrationWBDesktop not range");
                return false;
            }
            if ((ranges[0].x.length() == 0) || (ranges[0].y.length() == 0))
            {
                if (interactive)
                {
                    MessageBox.Show("Поле с номером ячейки не найдено. Удостоверьтесь, что поле с номером ячейки ничего не закрывает и оно видно полностью.");
                }
                Log("calibrationWBDesktop null range");
                return false;
            }

            // Only the first region after filtering is used; its width becomes the saved
            // correction.
            WBDesktopCorrection = ranges[0].x.length();
            Log("calibrationWBDesktop " + ranges[0].ToString());
            saveSettings("WBDesktopCorrection", WBDesktopCorrection.ToString());
            if (interactive)
            {
                // OCR reads the screenshot field rather than the bitmap argument. The calibration
                // button passes that same field, so for that caller they are the same image.
                string ocrText = ocrFromBitmapWildberriesDesktop(ref screenshot, "#EFF1F4");

                if ((ocrText == "") || (ocrText == "0"))
                {
                    MessageBox.Show("Не удалось распознать номер ячейки, проведите калибровку еще раз согласно инструкции.");
                    return false;
                }

                MessageBox.Show("Распознанный номер ячейки: " + ocrText + ". Если номер распознан верно, калибровка завершена успешно. В ином случае проведите калибровку еще раз согласно инструкции.");
            }
            return true;
        }
        private void button_calibrationWBDesktop_Click(object sender, RoutedEventArgs e)
        {
            if (flagRun)
            {
                MessageBox.Show("Калибровка во время работы невозможна. Выключите автоматический режим.");
                return;
            }
            // Calibration is refused while running. Otherwise the window is hidden during capture
            // so it does not cover the cell number field.
            this.Hide();
            getScreen();
            this.Show();
            calibrationWBDesktop(screenshot);
        }

        /// <summary>
        /// Gives every marketplace item its plain icon at 0.4 opacity and hides the calibration
        /// button. updateMarketplaceImage then highlights the active mode.
        /// </summary>
        void clearMarketplaceListView()
        {
            button_calibrationWBDesktop.Visibility = Visibility.Collapsed;
            foreach (ListItem item in listMarketplace)
            {
                switch (item.mode)
                {
                    case MARKETPLACE_MODE.WILDBERRIES_NPOS:
                        item.Image = (DrawingImage)this.Resources["WBNPOS"];
                        break;
                    case MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS:
                        item.Image = (DrawingImage)this.Resources["WBNPOS"];
                        break;
                    case MARKETPLACE_MODE.WILDBERRIES_DESKTOP:
                        item.Image = (DrawingImage)this.Resources["WBDesktop"];
                        break;
                    case MARKETPLACE_MODE.OZON:
                        item.Image = (DrawingImage)this.Resources["OZON"];
                        break;
                    case MARKETPLACE_MODE.YANDEX:
                        item.Image = (DrawingImage)this.Resources["YM"];
                        break;
                    case MARKETPLACE_MODE.YANDEX_PARTNER:
                        item.Image = (DrawingImage)this.Resources["YM"];
                        break;
                }
                item.Opacity = 0.4;
            }
            listView_marketplace.ItemsSource = listMarketplace;
        }
        /// <summary>
        /// Returns the first item with that mode, or null. updateMarketplaceImage uses the result
        /// without a null check, so each mode it handles needs an item in listMarketplace.
        /// </summary>
        ListItem GetItemFromMode(MARKETPLACE_MODE mode)
        {
            foreach (ListItem item in listMarketplace)
            {
                if (item.mode == mode)
                {
                    return item;
                }
            }
            return null;
        }

        void updateMarketplaceImage()
        {
            clearMarketplaceListView();
            // Only the active mode gets its _ok icon at full opacity. The desktop mode also shows
            // the calibration button again after the clear above hid it.
            switch (mode)
            {
                case MARKETPLACE_MODE.WILDBERRIES_NPOS:
                    {
                        ListItem item = GetItemFromMode(mode);
                        item.Image = (DrawingImage)this.Resources["WBNPOS_ok"];
                        item.Opacity = 1;
                    }
                    break;
                case MARKETPLACE_MODE.WILDBERRIES_NPOS_PLUS:
                    {
                        ListItem item = GetItemFromMode(mode);
                        item.Image = (DrawingImage)this.Resources["WBNPOS_ok"];
                        item.Opacity = 1;
                    }
                    break;
                case MARKETPLACE_MODE.WILDBERRIES_DESKTOP:
                    {
                        ListItem item = GetItemFromMode(mode);
                        item.Image = (DrawingImage)this.Resources["WBDesktop_ok"];
                        item.Opacity = 1;
                        button_calibrationWBDesktop.Visibility = Visibility.Visible;
                    }
                    break;
                case MARKETPLACE_MODE.OZON:
                    {
                        ListItem item = GetItemFromMode(mode);
                        item.Image = (DrawingImage)this.Resources["OZON_ok"];
                        item.Opacity = 1;
                    }
                    break;
                case MARKETPLACE_MODE.YANDEX:
                    {
                        ListItem item = GetItemFromMode(mode);
                        item.Image = (DrawingImage)this.Resources["YM_ok"];
                        item.Opacity = 1;
                    }
                    break;
                case MARKETPLACE_MODE.YANDEX_PARTNER:
                    {
                        ListItem item = GetItemFromMode(mode);
                        item.Image = (DrawingImage)this.Resources["YM_ok"];
                        item.Opacity = 1;
                    }
                    break;
            }
            // Refresh makes the list re-read the changed Image and Opacity values.
            listView_marketplace.Items.Refresh();
            updateIsCheckPrintOzonAfterDefice();
        }

        void updateMarketplaceChange(MARKETPLACE_MODE mode_change)
        {
            // The old mode is checked before the assignment. Switching from desktop keeps the
            // correction, while switching into desktop from another mode resets it to -1, which
            // triggers the calibration prompt below.
            if (mode != MARKETPLACE_MODE.WILDBERRIES_DESKTOP)
            {// Это не рабочий конец программы, глобальная переменная должна сброситься
                WBDesktopCorrection = -1;
            }
            mode = mode_change;
            updateMarketplaceImage();
            saveSettings("mode", ((int)mode).ToString());
            // The prompt appears only after the form has loaded, and only for the desktop mode
            // without calibration; it then opens the settings page.
            if (FormLoaded)
            {
                if ((WBDesktopCorrection == -1) && (mode == MARKETPLACE_MODE.WILDBERRIES_DESKTOP))
                {
                    button_calibrationWBDesktop.Visibility = Visibility.Visible;
                    new MessageBoxNotification("Информация", "\n\tДля корректной работы необходимо произвести один раз калибровку на странице настроек программы, выполнив следующие действия:\n• развернуть WB_Point Desktop на весь экран\n• отсканировать один товар на приемку\n• проверить, что номер ячейки полностью виден на экране и ничем не закрыт\n• нажать кнопку 'Калибровка' на странице настроек.\n\n\tЭто необходимо для предотвращения печати ошибочных символов во время анимации WB_Point Desktop. Работа программы возможна и без калибровки, но при появлении ошибок лучше её произвести.")
                    {
                        Owner = this
                    }.ShowDialog();
                    if (grid_settingsPage.Visibility == Visibility.Collapsed)
                    {
                        grid_settingsPage.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        private void listView_marketplace_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The hit test finds the visual under the cursor and walks up to its ListViewItem. A
            // click outside any item does nothing.
            System.Windows.Media.HitTestResult result = System.Windows.Media.VisualTreeHelper.HitTest(listView_marketplace, e.GetPosition(listView_marketplace));
            if (result != null)
            {
                DependencyObject parent = result.VisualHit;
                while (parent != null && !(parent is System.Windows.Controls.ListViewItem))
                {
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                }
                System.Windows.Controls.ListViewItem listViewItem = parent as System.Windows.Controls.ListViewItem;
                if (listViewItem != null)
                {
                    // Доступ к данным элемента, на который был выполнен щелчок
                    var itemData = listViewItem.DataContext as ListItem;
                    if (itemData != null)
                    {
                        // Switching marketplace is refused while auto mode runs.
                        if (flagRun)
                        {
                            MessageBox.Show("Смена маркетплейса во время работы невозможна. Выключите автоматический режим нажатием клавиши F8.");
                            return;
                        }
                        Log(String.Format("Select marketplace {0}", itemData.mode));

                        updateMarketplaceChange(itemData.mode);
                    }
                }
            }
        }

        private void button_update_Click(object sender, RoutedEventArgs e)
        {
            update();
        }

        private void button_yandexTestLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the support chat through the shell; a failure is shown in a message box.
                Process.Start("https://t.me/example_support_bot");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка во время перехода на Self-test дополнительных компонентов. Exception: " + ex.Message);
            }
        }

        void updateIsCheckPrintOzonAfterDefice()
        {
        }
        void updateIsCheckPrintWBMinimalValue(bool value)
        {
            // Only stores the value; saving it is left to the caller.
            isCheckPrintWBMinimalValue = value;
        }

        private void checkbox_OZONPrintDefice_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked share this logic. Reading IsChecked makes the saved value
            // match the box in both cases.
            isCheckPrintOzonAfterDefice = (sender as CheckBox).IsChecked.Value;
            saveSettings("isCheckPrintOzonAfterDefice", isCheckPrintOzonAfterDefice.ToString());
        }

        private void checkbox_OZONPrintDefice_Unchecked(object sender, RoutedEventArgs e)
        {
            isCheckPrintOzonAfterDefice = (sender as CheckBox).IsChecked.Value;
            saveSettings("isCheckPrintOzonAfterDefice", isCheckPrintOzonAfterDefice.ToString());
        }
    }
}
