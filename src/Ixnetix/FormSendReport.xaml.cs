using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixnetix
{
	public partial class FormSendReport : Window
	{
		private MARKETPLACE_MODE _mode;
		private string pvz_id;
		private string login;

		private string user_pvz_id;
		private string currentReport = "";

		Bitmap screen;

		public FormSendReport(MARKETPLACE_MODE mode, string inpvz_id, string inlogin, string inuser_pvz_id, Bitmap inscreen)
		{
			InitializeComponent();
			_mode = mode;
			pvz_id = inpvz_id;
			login = inlogin;
			user_pvz_id = inuser_pvz_id;
			screen = inscreen;
		}

		private void button_send_Click(object sender, RoutedEventArgs e)
		{
			// The owner must be a MainWindow, because every outcome writes its status text and
			// icon to that window's controls.
			MainWindow mw = (MainWindow)this.Owner;

			// Родительский каталог для временных файлов (%TEMP%)
			string tempPath = System.IO.Path.GetTempPath();
			// Создаём уникальный каталог:
			string uniqueDir = "";
			// Up to 1000 GUID paths are tried, and the loop stops at the first one not on disk. If
			// none is free, the last path generated is used.
			for (int attempt = 0; attempt < 1000; attempt++)
			{
				// Генерация имени (уникальное за счёт Guid + проверка существования, не более 1000 попыток)
				string newGuid = Guid.NewGuid().ToString();
				uniqueDir = System.IO.Path.Combine(tempPath, newGuid);
				if (!System.IO.Directory.Exists(uniqueDir))
				{
					break;
				}
			}

			// The archive is built from this subfolder but written one level up, so Archive.zip
			// never sits inside the folder being zipped.
			string tempDirArchive = uniqueDir + System.IO.Path.DirectorySeparatorChar + "tempDirArchive"; // временный каталог для подготовки архива с отчетом об ошибке


			string zipFilePath = uniqueDir + System.IO.Path.DirectorySeparatorChar + "Archive.zip";
			//---- подготовка файлов -------
			// очистка директории, проверка существует он или нет
			try // выполнение в пробу
			{
				// Создание временных каталогов

				// проверим если директория не существует, то значит создадим
				if (!Directory.Exists(uniqueDir))
				{
					Directory.CreateDirectory(uniqueDir);
				}

				// проверим если директория не существует, то значит создадим
				if (!Directory.Exists(tempDirArchive))
				{
					Directory.CreateDirectory(tempDirArchive);
				}
				else // если она существует, то значит значит проверим ее на наличие файлов и очистим
				{
					// A leftover folder is deleted and created again so that stale files from an
					// earlier run cannot get into the archive.
					Directory.Delete(tempDirArchive, true);
					Directory.CreateDirectory(tempDirArchive);
				}
			}
			catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
			{
				MessageBox.Show("Во время создания/очистки каталогов произошло исключение: " + ex.Message);
				Close();
				Close();
				return;
			}
			// сохраняем полноэкранный скриншот, который был получен в момент открытия этого окна
			try
			{
				screen.Save(tempDirArchive + @"\" + "allScreen.png");
			}
			catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
			{
				MessageBox.Show("Во время получения скриншота экрана произошло исключение: " + ex.Message);
				Close();
				return;
			}
			// сначала копируем файл log.txt из папки пользователя в папку для упаковки
			try
			{
				// This relative path resolves against the process's current directory, not the
				// executable's folder.
				System.IO.File.Copy("log.txt", tempDirArchive + @"\" + "log.txt");
			}
			catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
			{
				MessageBox.Show("Во время копирования файла логов log.txt произошло исключение: " + ex.Message);
				Close();
				return;
			}

			// затем добавляем информацию об операционной системе, ее версии и прочей информации.
			try
			{
				// GetSystemInformation returns an exception text instead of throwing, so this
				// catch only covers the file write.
				System.IO.File.AppendAllText(tempDirArchive + @"\" + "sysinfo.txt", SysInformation.GetSystemInformation()
					+ "Mode: " + _mode.ToString());
			}
			catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
			{
				MessageBox.Show("Во время создания файла с обезличенной информацией о системе sysinfo.txt произошло исключение: " + ex.Message);
				Close();
				return;
			}


			try
			{
				// currentReport holds the label of the last checked radio button. Window_Loaded
				// checks one at start, so it is normally set.
				System.IO.File.AppendAllText(tempDirArchive + @"\" + "additional_info.txt", currentReport + "\n" + textBox_additionalInformation.Text);
			}
			catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
			{
				MessageBox.Show("Во время создания файла с дополнительной информацией additional_info.txt произошло исключение: " + ex.Message);
				Close();
				return;
			}

			// ---- создание архива -------------------
			//создаем архив
			try
			{
				// CreateFromDirectory throws if zipFilePath already exists. A fresh uniqueDir is
				// what keeps the name free.
				ZipFile.CreateFromDirectory(tempDirArchive, zipFilePath);
			}
			catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
			{
				MessageBox.Show("Во время создания архива " + zipFilePath + "произошло исключение: " + ex.Message);
				DialogResult = true;
				Close();
				return;
			}

			// после создания архива удалим содержимое папки tempDirArchive
			try
			{
				// Only the staging folder is removed. Archive.zip stays in uniqueDir so the user
				// can send it by hand if the upload fails.
				Directory.Delete(tempDirArchive, true);
			}
			catch // если тут произойдет исключение мы его игнорируем
			{ }


			// отправляем на сервер
			string url = @"http://203.0.113.10/load.php";
			string fileParameterName = "files"; // это название параметра в методе POST в PHP
			string contentType = "application/zip";

			string fileNameSend = Path.GetFileName(zipFilePath);

			var nvc = new NameValueCollection();
			nvc.Add("pvz_id", pvz_id);
			nvc.Add("login", login);
			string utcNow = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
			nvc.Add("date_send", utcNow);
			nvc.Add("user_pvz_id", user_pvz_id);

			try
			{
				using (var client = new WebClient())
				{
					// The boundary must not occur anywhere in the body. It is built from 27 dashes
					// and the hex tick count.
					string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
					client.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);

					StringBuilder builder = new StringBuilder();

					// Each field becomes its own part: a boundary line, a Content-Disposition
					// line, a blank line, then the value. AppendLine adds Environment.NewLine,
					// which is CRLF on Windows.
					foreach (string key in nvc.Keys)
					{
						builder.AppendLine($"--{boundary}");
						builder.AppendLine($"Content-Disposition: form-data; name=\"{key}\"");
						builder.AppendLine();
						builder.AppendLine(nvc[key]);
					}

					builder.AppendLine($"--{boundary}");
					builder.AppendLine($"Content-Disposition: form-data; name=\"{fileParameterName}\"; filename=\"{fileNameSend}\"");
					builder.AppendLine($"Content-Type: {contentType}");
					// The blank line ends the file part's headers, so the zip bytes must follow it
					// directly with no extra separator.
					builder.AppendLine();

					string header = builder.ToString();
					byte[] headerBytes = Encoding.UTF8.GetBytes(header);
					byte[] fileBytes = System.IO.File.ReadAllBytes(zipFilePath);
					// The body is the header bytes followed by the file bytes. For example, a
					// 300-byte header and a 10000-byte zip give 10300 bytes.
					byte[] bodyBytes = new byte[headerBytes.Length + fileBytes.Length];

					System.Buffer.BlockCopy(headerBytes, 0, bodyBytes, 0, headerBytes.Length);
					System.Buffer.BlockCopy(fileBytes, 0, bodyBytes, headerBytes.Length, fileBytes.Length);

					// The leading CRLF ends the file data before the closing boundary, and the
					// trailing "--" marks the last part.
					string footer = $"\r\n--{boundary}--\r\n";
					byte[] footerBytes = Encoding.UTF8.GetBytes(footer);
					// The footer adds about 50 bytes, so the example body grows from 10300 to
					// about 10350 bytes.
					byte[] finalBytes = new byte[bodyBytes.Length + footerBytes.Length];

					System.Buffer.BlockCopy(bodyBytes, 0, finalBytes, 0, bodyBytes.Length);
					System.Buffer.BlockCopy(footerBytes, 0, finalBytes, bodyBytes.Length, footerBytes.Length);

					// отправка
					byte[] responseData = client.UploadData(url, "POST", finalBytes);

					string responseStr = Encoding.UTF8.GetString(responseData);

					// JObject.Parse throws on a non-JSON reply. The outer catch then shows the
					// failure and opens the archive folder.
					JObject parsedJson = JObject.Parse(responseStr);
					// Проверяем наличие ключа "error" в Json
					if (parsedJson.ContainsKey("error"))
					{
						mw.textBlock_sendStatus.Text = "Данные об ошибке отправить не удалось, будет открыта папка с архивом, который вы можете самостоятельно отправить в чат Склад-Плюс или на email указанные на сайте.\n " +  parsedJson["error"].ToString();
						mw.textBlock_sendStatusDescription.Text = "Ошибка";
						mw.image_sendStatus.Source = (DrawingImage)mw.Resources["notWork"];


						// открываем папку с архивом
						try
						{

							System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(zipFilePath));

						}
						catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
						{
							MessageBox.Show("Во время запуска проводника для открытия папки " + Path.GetDirectoryName(zipFilePath) + "произошло исключение: " + ex.Message);
							DialogResult = true;
							Close();
							return;
						}



						DialogResult = true;
						Close();
						return;
					}
					// если сервер вернул номер заявки, то отчет принят
					if (parsedJson.ContainsKey("complete"))
					{
						mw.textBlock_sendStatus.Text = "Данные об ошибке отправлены";
						string numberZaiavki = parsedJson["complete"].ToString();
						mw.textBlock_sendStatusDescription.Text = "Ваш номер заявки: " + numberZaiavki + ".\nЕсли у вас есть дополнительная информация, свяжитесь с нами в чате поддержке, доступном на сайте \"sklad-plus.example\".";
						mw.image_sendStatus.Source = (DrawingImage)mw.Resources["work"];

						mw.Log("Отправлен отчет об ошибке ");
						DialogResult = true;
						Close();
						return;

					}
					else // обработка иной ошибки от сервера в JSON
					{
						mw.Log("sendAnalizeDataToServer Json error " + responseStr);
						mw.textBlock_sendStatus.Text = "Данные об ошибке отправить не удалось, будет открыта папка с архивом, который вы можете самостоятельно отправить в чат Склад-Плюс или на email указанные на сайте.";
						mw.textBlock_sendStatusDescription.Text = "Неизвестная ошибка";
						mw.image_sendStatus.Source = (DrawingImage)mw.Resources["notWork"];
						// открываем папку с архивом (исключение обработает catch ниже)
						System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(zipFilePath));
						DialogResult = true;
						Close();
						return;
					}
				}
			}
			catch (Exception wex) // WebException, ответ не в формате JSON или ошибка чтения архива
			{
				// Здесь можно получить HttpWebResponse и прочитать тело ответа
				var response = (wex as WebException)?.Response as HttpWebResponse;
				if (response != null)
				{
					Console.WriteLine("HTTP Status Code: " + (int)response.StatusCode);
					using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
					{
						string errorText = reader.ReadToEnd();
						Console.WriteLine("Server Response: " + errorText);
					}
				}
				else
				{
					Console.WriteLine("WebException without HttpWebResponse: " + wex.Message);
				}
				mw.textBlock_sendStatus.Text = "Данные об ошибке отправить не удалось, будет открыта папка с архивом, который вы можете самостоятельно отправить в чат Склад-Плюс или на email указанные на сайте.";
				mw.textBlock_sendStatusDescription.Text = "Неизвестная ошибка";
				mw.image_sendStatus.Source = (DrawingImage)mw.Resources["notWork"];

				// открываем папку с архивом
				try
				{

					System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(zipFilePath));

				}
				catch (Exception ex) // если исключение, то сначала выведем ошибку на экран, закроем окно и прервем работу обработки нажатия кнопки.
				{
					MessageBox.Show("Во время запуска проводника для открытия папки " + Path.GetDirectoryName(zipFilePath) + "произошло исключение: " + ex.Message);
					DialogResult = true;
					Close();
					return;
				}
			}
			// This point is reached only from the outer catch, after Explorer has started.
			DialogResult = true;
			Close();
		}


		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{			
			// Remaining count is MaxLength minus the current length. For example, MaxLength 1000
			// with 240 characters typed shows 760.
			textBlock_countSymbol.Text = string.Format("(осталось {0} символов):", textBox_additionalInformation.MaxLength - textBox_additionalInformation.Text.Length);
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			RadioButton radioButton = sender as RadioButton;

			currentReport = radioButton.Content.ToString();
			// Проверяем, является ли sender вашим конкретным RadioButton
			if (radioButton == radioButton_errorOcr)
			{
				// OCR and scan problems show the same advice. Only the WBDesktop mode gets the
				// calibration hint.
				if(_mode == MARKETPLACE_MODE.WILDBERRIES_DESKTOP)
				{
					textBlock_recomendation.Text = "Для корректной работы в WBDesktop необходимо произвести корректировку, нажав одноименную кнопку на панели настройки программы. " +
						"Так же необходимо, чтобы WBDesktop был открыт на весь экран вашего компьютера и чтобы в процессе работы номер ячейки был виден полностью и не был задвинут за пределы экрана, не закрыт другими окнами. ";

				}
				else
				{
					textBlock_recomendation.Text = "Для уверенного распознавания без ошибок необходимо, чтобы в процессе работы номер ячейки был виден полностью и не был задвинут за пределы экрана, не закрыт другими окнами.\n" +
						"Так же если случается программа не верно определяет номер ячейки с экрана возможно стоит или уменьшить или увеличить масштаб изображения (ctrl+колесико мышки) при работе в веб версиях маркетплейсов.\n" +
						"Нет одной настройки для всех, т.к у всех разные компьютеры, разрешение монитора и принтеры. Но мы стараемся упростить настройку и работу программы. ";

				}
			}
			if (radioButton == radioButton_errorScan)
			{
				if (_mode == MARKETPLACE_MODE.WILDBERRIES_DESKTOP)
				{
					textBlock_recomendation.Text = "Для корректной работы в WBDesktop необходимо произвести корректировку, нажав одноименную кнопку на панели настройки программы. " +
						"Так же необходимо, чтобы WBDesktop был открыт на весь экран вашего компьютера и чтобы в процессе работы номер ячейки был виден полностью и не был задвинут за пределы экрана, не закрыт другими окнами. ";

				}
				else
				{
					textBlock_recomendation.Text = "Для уверенного распознавания без ошибок необходимо, чтобы в процессе работы номер ячейки был виден полностью и не был задвинут за пределы экрана, не закрыт другими окнами.\n" +
						"Так же если случается программа не верно определяет номер ячейки с экрана возможно стоит или уменьшить или увеличить масштаб изображения (ctrl+колесико мышки) при работе в веб версиях маркетплейсов.\n" +
						"Нет одной настройки для всех, т.к у всех разные компьютеры, разрешение монитора и принтеры. Но мы стараемся упростить настройку и работу программы. ";

				}
			}
			if (radioButton == radioButton_errorNetwork)
			{
				textBlock_recomendation.Text = "Если у вас происходят частые ошибки, возвращаемые с сервера или программа не может подключиться к серверу, проверьте настройки сетевого соединения и работоспособность интернета.";
			}
			if (radioButton == radioButton_errorPrint)
			{
				textBlock_recomendation.Text = "В случае, если программа при печати и/или нажатии кнопки \"распечатать последнюю распознанную ячейку\" зависает - проверьте работоспособность принтера. " +
					"При настройке драйвера принтера на прямую печать, программа ожидает окончания печати от принтера. Это стандартное поведение в системе Windows, поэтому проверьте питание принтера, его подключение к компьютеру. " +
					"Попробуйте распечатать что-либо из другой программы (к примеру блокнота).";
			}
			if (radioButton == radioButton_errorOther)
			{
				textBlock_recomendation.Text = "Если ваша ошибка не имеет категории, то для решения и воспроизведения проблемы нам необходимо как можно более подробное и четкое описание ошибки. " +
					"Укажите все шаги, которые приводят к возникновению ошибки, а также все действия, которые вы уже предпринимали для ее устранения. Если возможно, предоставьте скриншоты или видео, демонстрирующие проблему. " +
					"Это поможет нам лучше понять суть проблемы и быстрее найти решение. Вы также можете предоставить ссылку на видео, если оно загружено на какой-либо видеохостинг, например, YouTube. Ваше сотрудничество значительно ускорит процесс выявления и устранения ошибки.";
			}

		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Checking this button raises Checked, which sets currentReport and the advice text
			// before the user can press send.
			radioButton_errorOcr.IsChecked = true;
		}
	}
}
