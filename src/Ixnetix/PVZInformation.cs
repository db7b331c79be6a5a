/*
 * Turns one pickup-point JSON entry into a plain record of six string properties read from fixed
 * keys.
 */
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace Ixnetix
{
	public class PVZInformation : INotifyPropertyChanged
	{
		/// <summary>
		/// The string casts give null for a key that is missing or holds JSON null, so any property
		/// may be null.
		/// </summary>
		public PVZInformation(JToken jsonDictionary)
		{
			Id = (string)jsonDictionary["pvz_id"];
			Name = (string)jsonDictionary["name"];
			Type = (string)jsonDictionary["pvz_type"];
			AvailableLabel = (string)jsonDictionary["available_label"];
			Created_At = (string)jsonDictionary["created_at"];
			Updated_AT = (string)jsonDictionary["updated_at"];
		}

		public string Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string AvailableLabel { get; set; }
		public string Created_At { get; set; }
		public string Updated_AT { get; set; }

		/// <summary>
		/// The auto-property setters never call OnPropertyChanged, so this event fires only if a
		/// subclass raises it.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
