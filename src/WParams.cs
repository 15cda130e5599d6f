/*
 * Context parameter object offering two DokumentHandlowy array properties, each paired with a list
 * method. The products list reuses the raw-materials list, so both offer the same view of trade
 * documents whose category is external material issue.
 */
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Types;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kadry;
using Soneta.Kasa;
using Soneta.Ksiega;
using Soneta.Zadania;

namespace talsaDex
{
	public class WParams : ContextBase
	{
		const string Key = "Pracownicy";
		public WParams(Context context)
			: base(context)
		{
		}

		public DokumentHandlowy[] ZleceniaSurowce { get; set; }
		public object GetListZleceniaSurowce()
		{
			HandelModule hm = HandelModule.GetInstance(Session);

			RowCondition rc = new FieldCondition.Equal("Kategoria", KategoriaHandlowa.MaterialowyRozchodZew);
			// The category condition both picks the subset of the date index and is set on the
			// view itself.
			View v = hm.DokHandlowe.WgData[rc].CreateView();
			v.Condition = rc;
			return v;
		}

		public DokumentHandlowy[] ZleceniaProdukty { get; set; }
		public object GetListZleceniaProdukty()
		{
			return GetListZleceniaSurowce();
		}
	}
}
