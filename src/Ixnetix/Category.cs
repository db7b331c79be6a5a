/*
 * Category pairs a display name with an observable list of File records (name, time in
 * milliseconds, result text) and exposes Header, which combines the name and file count. Changing
 * Name, replacing Files or adding and removing items all raise PropertyChanged for "Header", so
 * bound views redraw it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixnetix
{
	public class Category : INotifyPropertyChanged
	{
		private string name;
		public ObservableCollection<File> files;

		public string Name
		{
			get => name;
			set
			{
				name = value;
				OnPropertyChanged("Header"); // Обновить заголовок при изменении имени
			}
		}

		public ObservableCollection<File> Files
		{
			get => files;
			set
			{
				// Unsubscribing from the old list before the swap stops it from still raising
				// Header updates. A null list is allowed, and Header then shows 0.
				if (files != null)
					files.CollectionChanged -= Files_CollectionChanged; // Отвязать событие
				files = value;
				if (files != null)
					files.CollectionChanged += Files_CollectionChanged; // Привязать событие

				OnPropertyChanged("Header"); // Обновить заголовок при изменении файлов
			}
		}

		private void Files_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Обновляем заголовок при изменении коллекции
			OnPropertyChanged("Header");
		}

		// Заголовок с количеством файлов
		public string Header => $"{Name} ({Files?.Count ?? 0} файлов)";

		// Реализация INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class File
	{
		public string FileName { get; set; }
		public int TimeInMilliseconds { get; set; }
		public string ResultText { get; set; }
	}
}
