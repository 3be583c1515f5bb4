/*
 * Plain data record for an item row; its display text is only the Model value.
 */
namespace ZenvaVan
{
	public class Item
	{
		public int Id {
			get; set;
		}
		public string Manufacturer {
			get; set;
		}
		public string Table {
			get; set;
		}
		public string Model {
			get; set;
		}
		
		/// <summary>
		/// Lists or boxes that show an Item via ToString display only its Model text.
		/// </summary>
		public override string ToString()
			{ return Model; }
	}
}
