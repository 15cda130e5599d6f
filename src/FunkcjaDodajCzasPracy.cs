/*
 * Adds one work-time task per selected employee and per day of a chosen period, using a parameter
 * form. CPParms is the form: its setters keep the start time, end time and daily hours consistent,
 * preset a budget and budget position for sick leave or holiday, and supply the choice lists for
 * day type and budget position. FunkcjaDodajCzasPracy reads the form once and then, for every
 * employee and day, creates and saves a task in its own session. A failure on one day is caught
 * and counted, so the remaining days are still processed, and the counts and error messages come
 * back in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Types;

[assembly: Worker(typeof(talsaDex.FunkcjaDodajCzasPracy), typeof(Zadanie))]
namespace talsaDex
{
    /// <summary>
    /// Parameter form for adding work time. Several setters change other properties, so the order
    /// in which fields are set matters.
    /// </summary>
    public class CPParms : ContextBase
    {
        public CPParms(Context context)
            : base(context)
        {
            // Both modules come from the context session. The budget lookup in the TypDnia setter
            // and the dictionary list in GetListTypDnia use them.
            bus = Soneta.Business.Db.BusinessModule.GetInstance(context.Session);
            zm = ZadaniaModule.GetInstance(context.Session);
        }

        [Required, Priority(1), Caption("Okres")]
        public FromTo Okres { get; set; }
        
        [Required,Priority(2),Caption("Pracownicy")]
        public Soneta.Kadry.Pracownik[] Pracownicy { get; set; }

        /// <summary>
        /// Defaults to 7:00. With the default end time of 15:00, the form starts at 8 daily hours.
        /// </summary>
        Time czasOd = new Time(7, 0);

        [Priority(3), Caption("Od godziny")]
        public Time CzasOd
        {
            get
            {
                return czasOd;
            }
            set
            {
                czasOd = value;
                base.OnChanged();
            }
        }

        /// <summary>
        /// Derived rather than stored. For example, 7:00 to 15:00 gives 480 minutes, so the getter
        /// returns 8:00. Setting 6:00 while CzasOd is 7:00 moves CzasDo to 13:00.
        /// </summary>
        [Priority(4), Caption("Dzienna ilość godzin")]
        public Time IloscGodzin
        {
            get
            {
                // Built from the minute count between the two times, so it always matches the
                // current CzasOd and CzasDo.
                return new Time((CzasDo - CzasOd).TotalMinutes);
            }
            set
            {
                CzasDo = CzasOd + value;
                base.OnChanged();
            }
        }

        Time czasDo = new Time(15, 0);
        [Priority(5), Caption("Do godziny")]
        public Time CzasDo
        {
            get
            {
                return czasDo;
            }
            set
            {
                czasDo = value;
                base.OnChanged();
            }
        }

        /// <summary>
        /// Feature name under which the day type is stored on each task. It is also part of the
        /// dictionary key in GetListTypDnia.
        /// </summary>
        public static string F_TYPDNIA = "ZadTypDnia";



        string typDnia = "praca";
        [Required, Priority(6), Caption("Typ Dnia")]
        public string TypDnia
        {
            get
            {
                return typDnia;
            }
            // For "chorobowe" and "urlop", this setter also picks a budget and position and sets
            // both times to zero. Other values only store the type.
            set
            {
                //tutaj ustawiamy domyslny budzet
                if (value == "chorobowe" || value == "urlop")
                {
                    //budzet defaultowy na urlop i na L4
                    Soneta.Business.RowCondition rcmonth = new FieldCondition.Like("Symbol", Soneta.Types.Date.Today.Year.ToString().Substring(2, 2) + "%OCH");


                    // Takes the first budget whose symbol starts with the last two digits of the
                    // current year and ends with OCH. For example, a year ending in 25 gives the
                    // pattern "25%OCH".
                    Soneta.Zadania.Budzetowanie.BudzetProjektu domyslny = (Soneta.Zadania.Budzetowanie.BudzetProjektu)zm.BudzetyProjektu.wgSymbol[rcmonth].CreateView().GetFirst();
                    if(domyslny != null)
                    {
                        // Budzet is assigned before FazaProjektu because the Budzet setter clears
                        // FazaProjektu. The reverse order would lose the position just chosen.
                        Budzet = domyslny;

                        if(value == "urlop")
                             FazaProjektu = (Soneta.Zadania.Budzetowanie.PozycjaBudzProj)domyslny.PozycjeBudzProj[new Soneta.Business.FieldCondition.Like("Symbol","%ROBOCIZNA.URLOP")].CreateView().GetFirst();

                        if (value == "chorobowe")
                            FazaProjektu = (Soneta.Zadania.Budzetowanie.PozycjaBudzProj) domyslny.PozycjeBudzProj[new Soneta.Business.FieldCondition.Like("Symbol", "%ROBOCIZNA.CHOROBOWE")].CreateView().GetFirst();

                    }
                    // Both times are reset to 0:00, so IloscGodzin becomes zero. This happens even
                    // when no matching budget was found.
                    CzasOd = new Time(0, 0);
                    CzasDo = new Time(0, 0);

                }

                // The new type is stored only after the block above. While that block runs,
                // TypDnia still returns the previous value.
                typDnia = value;

                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Choice list for TypDnia, taken from the business dictionary entry "F.ZadTypDnia".
        /// </summary>
        public object GetListTypDnia()
        {
            return bus.Dictionary.GetValues("F." + F_TYPDNIA);
        }

         [Priority(7), Required]
         public BudzetProjektu Budzet
         {
             get
             {
               return budzet;
             }

             set
             {
                 budzet = value;

                 // Any previously chosen position belongs to the old budget, so it is cleared
                 // whenever the budget changes.
                 if (FazaProjektu != null) FazaProjektu = null;
                 OnChanged(EventArgs.Empty);
             }
         }


         [Required, Priority(8), Caption("Faza Budżetu")]
         public PozycjaBudzProj FazaProjektu { get; set; }

         /// <summary>
         /// Choice list for FazaProjektu. It is empty while no budget is chosen.
         /// </summary>
         public object GetListFazaProjektu()
         {
             List<PozycjaBudzProj> ret = new List<PozycjaBudzProj>();

             if (Budzet != null)
             {
                 foreach (PozycjaBudzProj pz in Budzet.PozycjeBudzProj)
                 {
                     // For "dojazd", only positions whose symbol contains DOJAZD are offered.
                     // Every other day type gets positions whose symbol starts with ROBOCIZNA.
                     if (
                         (TypDnia != "dojazd" && pz.Symbol.StartsWith("ROBOCIZNA"))
                         || (TypDnia == "dojazd" && pz.Symbol.Contains("DOJAZD"))
                         )
                         ret.Add(pz);

                 }
             }

             return ret;
         }

         bool edd = false;

        [Priority(9), Caption("Włącz DodatekD")]
        public bool editDodatekD
        {
            get
            {
                return edd; 
            }
            // Switching the option off resets DodatekD to 0, so a hidden value cannot reach the
            // tasks.
            set
            {
                if (value == false)                   DodatekD = 0;
                edd = value;
                OnChanged(EventArgs.Empty);
            }
        }

        [Priority(10), Caption("Dodatek D[szt]")]
        public decimal DodatekD { get; set; }
        /// <summary>
        /// Keeps DodatekD read-only until editDodatekD is switched on.
        /// </summary>
        public bool IsReadOnlyDodatekD()
        {
            return editDodatekD == false;
        }

        [Priority(11), Caption("Współczynnik stawki")]
        public Percent WspolczynnikStawki { get; set; }

        private Soneta.Business.Db.BusinessModule bus;
        public static string F_ZadBudzet = "ZadBudzet";
        public static string F_ZadFazaBudżetu = "ZadFazaBudżetu";
        public static string F_ZadPracownik = "Pracownik";
        public static string F_ZadIleGodzin = "ZadIleGodzin";

        private ZadaniaModule zm;
        public BudzetProjektu budzet;
    }
    /// <summary>
    /// Action on tasks that turns the CPParms form into KP tasks.
    /// </summary>
    public class FunkcjaDodajCzasPracy
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }
        [Context]
        public Zadanie[] Zadania
        {
            get { return zadania; }
            set { zadania = value; }
        }

        [Context]
        public CPParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }

        [Action(
       "Dodaj czas pracy",
       Description = "Dodaj czas pracy",
       Priority = 1000,
       Icon = ActionIcon.Clock2,
       Mode = ActionMode.ReadOnlySession | ActionMode.Menu,
       Target = ActionTarget.ToolbarWithText)]
        public Soneta.Business.UI.MessageBoxInformation Funkcja()
        {
            String msg = "";
            int dodano = 0;
            int bledow = 0;

            
            // Every employee is combined with every day of Okres. For example, 2 employees over 3
            // days give 6 attempts.
            foreach (Soneta.Kadry.Pracownik pr in Parms.Pracownicy)
            {
                foreach(Date dat in Parms.Okres)
                

                  try{  

                      // A fresh session per task means one failed save cannot roll back tasks that
                      // were already saved.
                      using (Session ses = Context.Login.CreateSession(false, false))
                    {
                        using (ITransaction ts = ses.Logout(true))
                        {
                            Zadanie zad = new Zadanie();

                            ZadaniaModule zm = ZadaniaModule.GetInstance(ses);
                            Soneta.Kadry.KadryModule km = Soneta.Kadry.KadryModule.GetInstance(ses);

                            // The task gets the KP definition before it is added to the table, and
                            // its other fields are filled only after it has been added.
                            zad.Definicja = zm.DefZadan.WgSymbolu["KP"];                           
                            zm.Zadania.AddRow(zad);

                            zad.DataOd = dat;
                            zad.DataDo = dat;
                            zad.CzasOd = (TimeSec)Parms.CzasOd;

                            zad.Features[CPParms.F_TYPDNIA] = Parms.TypDnia;
                            // The budget, position and employee are fetched again by Guid from the
                            // new session. The objects held by Parms belong to the form's session.
                            zad.Features[CPParms.F_ZadBudzet] = zm.BudzetyProjektu[Parms.Budzet.Guid];
                            zad.Features[CPParms.F_ZadFazaBudżetu] = zm.PozycjeBudzProj[Parms.FazaProjektu.Guid];
                            zad.Features[CPParms.F_ZadIleGodzin] = Parms.IloscGodzin;
                            zad.Features[CPParms.F_ZadPracownik] = km.Pracownicy[pr.Guid];

                            // The optional extras are written only when they are non-zero, so
                            // their features stay unset otherwise.
                            if (Parms.DodatekD != 0)
                            {
                                zad.Features["ZadDodD"] = Parms.DodatekD;
                            }

                            if (Parms.WspolczynnikStawki != Percent.Zero)
                            {
                                zad.Features["KpWspolczynnik"] = Parms.WspolczynnikStawki;
                            }



                            ts.CommitUI();
                        }

                        // The counter goes up only after both the commit and the save succeed.
                        ses.Save();
                        dodano++;
                    }

                }catch(Exception e)
                {
                    // Each error message is appended with a leading "|" separator.
                    msg = msg + "|"+e.Message;
                    bledow++;
                }

            }

            // For example, 5 successes and 1 failure give "Dodano zapisów : 5 Błędów : 1.|"
            // followed by the error text.
            msg = "Dodano zapisów : " + dodano + " Błędów : " + bledow + "."+msg;

                return new Soneta.Business.UI.MessageBoxInformation(null) {Text = msg};
        }

        private Context cx;
        private Zadanie[] zadania;
        private CPParms parms;
    }
}
