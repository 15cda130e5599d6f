/*
 * Holds the inputs for assigning an amount in a given month to chosen employees against one
 * position of a project budget. Setting Budzet raises a change notification. GetListFazaProjektu
 * then offers only that budget's positions as choices for FazaProjektu, so Budzet needs to be
 * chosen before FazaProjektu.
 */
using System;
using System.Collections.Generic;
using Soneta.Zadania.Budzetowanie;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Business.Db;
using Soneta.Types;

namespace talsaDex
{
  public sealed class CPremiaParms : ContextBase
  {
		public static String F_TYPDNIA = "ZadTypDnia";

		public static String F_ZadBudzet = "ZadBudzet";
		public static String F_ZadFazaBudżetu = "ZadFazaBudżetu";
    public static String F_ZadPracownik = "Pracownik";


    BusinessModule bus;

    public CPremiaParms(Context context) : base(context)
		{
      bus = BusinessModule.GetInstance(context.Session);
      
		}
		
		public BudzetProjektu budzet;

		[Required]
		[Caption("Miesiąc")]
    public YearMonth Miesiac { get; set; }

		[Required]
		[Caption("Pracownicy")]
		public Pracownik[] Pracownicy { get; set; }
		
	

		[Required]
		[Caption("Kwota")]
		public Decimal Kwota { get; set; }


		[Required]
		public BudzetProjektu Budzet
		{
			get { return budzet; }
			set
			{
				budzet = value;
				OnChanged(EventArgs.Empty);
			}
		}


		[Required]
		public PozycjaBudzProj FazaProjektu { get; set; }

    /// <summary>
    /// Returns an empty list while no budget is set. Otherwise it keeps positions whose symbol
    /// starts with "ROBO". The match is case-sensitive, so a symbol such as "robo1" is left out.
    /// </summary>
    public object GetListFazaProjektu()
    {

      var ll = new List<PozycjaBudzProj>();
      if (this.Budzet != null) {
        foreach (var item in this.Budzet.PozycjeBudzProj)
        {
          if (item.Symbol.StartsWith("ROBO"))
          {
            ll.Add(item);
          }

        }
        
      }
      return ll;
    }

  }
}
