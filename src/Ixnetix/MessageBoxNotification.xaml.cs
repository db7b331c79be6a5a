/*
 * Shows a window with a caller-supplied title and message. OK closes the window.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

namespace Ixnetix
{
	public partial class MessageBoxNotification : Window
	{
		public MessageBoxNotification(string title, string text)
		{
			InitializeComponent();
			textbox_title.Text = title;
			textbox_message.Text = text;
		}

		private void button_ok_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void label_linkCabinet_Click(object sender, RoutedEventArgs e)
		{
			// Opens the account login page in the default browser. A launch failure is only
			// written to the console, so the window stays open.
			try
			{
				// Open URL using the default browser
				System.Diagnostics.Process.Start("https://sklad-plus.example/login");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Ошибка при открытии страницы: " + ex.Message);
			}
		}
	}


}
