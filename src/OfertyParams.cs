/*
 * Filter parameters for a list of tasks of one task definition, named by the symbol passed in as
 * DEF. Changing Stan or Okres raises a change notification, while Kontrahent and Operator do not.
 * GetListStan offers only the task states that belong to that definition.
 */
using System;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Business.UI;
using Soneta.Types;
using Soneta.Business.Db;
using Soneta.CRM;

namespace talsaDex
{
  public class OfertyParams : ContextBase
	{
		const string Key = "OfertyParams";

    public string DEF;

		private Soneta.Zadania.StanZadania _stanZadania;
		[Caption("Stan")]
		public StanZadania Stan
		{
			get { return _stanZadania; }
			set
			{
				_stanZadania = value;
				OnChanged(EventArgs.Empty);
			}
		}
		/// <summary>
		/// Defaults to the calendar month that contains today.
		/// </summary>
		Soneta.Types.FromTo _okres = Soneta.Types.FromTo.Month(Soneta.Types.Date.Today);
		public Kontrahent Kontrahent { get; set; }
		public Soneta.Business.App.Operator Operator { get; set; }

		public Soneta.Types.FromTo Okres
		{
			get
			{
				return _okres;
			}
			set
			{
				_okres = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public OfertyParams(Context context, string _def) : base(context)
		{
      DEF = _def;
		}

		public object GetListStan()
		{
			ZadaniaModule module = ZadaniaModule.GetInstance(this);
			return module.StanyZadania.WgDefinicja[module.DefZadan.WgSymbolu[DEF]];
		}
	}

}
