/*
 * Holds the filter parameters for lists of connection orders: date ranges, task state, contract
 * project and manager. Each property setter raises OnChanged, so views that depend on the context
 * are rebuilt. GetListStan and GetListKontrakt supply the choice lists for the Stan and Kontrakt
 * fields.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.CRM;
using Soneta.Business.App;

namespace talsaDex
{
    public class PrzZlecParams : ContextBase
    {

        #region Constructor & fields
        private const string Key = "Przylacza";
        /// <summary>
        /// This is the symbol of the task definition whose states GetListStan lists; the
        /// constructor sets it.
        /// </summary>
        public string DEF = "";
        private StanZadania _stanZadania = null;
        /// <summary>
        /// This is the backing field of Kontrakt, and assigning it directly does not raise
        /// OnChanged.
        /// </summary>
        public Projekt projekt = null;
        private Operator kierownik = null;
        public PrzZlecParams(Context context, string _def, bool _tauron = false) : base(context)
        {
            Aktywne = true;

            DEF = _def;
            tauron = _tauron;

            // An operator with the Kierownik feature starts with the list filtered to themselves
            // as Kierownik.
            if (context.Login.Operator.Features["Kierownik"])
                Kierownik = context.Login.Operator;
        }
        private bool tauron = false;
        private FromTo _okres = FromTo.All;

        #endregion



        public FromTo Okres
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
        /// <summary>
        /// Defaults to the month that contains the current date at the moment the parameters are
        /// created.
        /// </summary>
        private FromTo _okresPP = FromTo.Month(Date.Today);
        public FromTo OkresPP
        {
            get
            {
                return _okresPP;
            }
            set
            {
                _okresPP = value;
                OnChanged(EventArgs.Empty);
            }
        }
        [Caption("Stan")]
        public StanZadania Stan
        {
            get
            {
                return _stanZadania;
            }
            set
            {
                _stanZadania = value;
                OnChanged(EventArgs.Empty);
            }
        }

        public object GetListStan()
        {
            ZadaniaModule zad = ZadaniaModule.GetInstance(this);
            // Looks up the task definition by DEF and lists the states of that definition only.
            return zad.StanyZadania.WgDefinicja[zad.DefZadan.WgSymbolu[DEF]].CreateView();
        }

        [Caption("Kontrakt Przyłączenia")]
        public Projekt Kontrakt
        {
            get
            {
                return projekt;
            }
            set
            {
                projekt = value;
                OnChanged(EventArgs.Empty);
            }
        }
        public object GetListKontrakt()
        {
            ZadaniaModule zad = ZadaniaModule.GetInstance(Context.Session);
            System.Collections.ArrayList a = new System.Collections.ArrayList();
            // When the flag passed as the third constructor argument is set, the list holds only
            // projects of definition P whose Kontrahent is the contractor found by a fixed code.
            // Otherwise it holds every project of definition P.
            if (tauron)
            {
                RowCondition warunekKontrahenta = new FieldCondition.Equal("Kontrahent", CRMModule.GetInstance(this.Context.Session).Kontrahenci.WgKodu["TAURON DYSTR"]);
                View proj = zad.Projekty.WgDefinicja[zad.DefProjektow.WgSymbolu["P"]][warunekKontrahenta].CreateView();
                // The condition keys the index and is also applied to the view's condition.
                proj.Condition = proj.Condition & warunekKontrahenta;
                foreach (Projekt p in proj)
                {
                    a.Add(p);
                }
            }
            else
            {
                foreach (Projekt p in zad.Projekty.WgDefinicja[zad.DefProjektow.WgSymbolu["P"]].CreateView())
                {
                    a.Add(p);
                }
            }
            return a;
        }
        public Operator Kierownik
        {
            get
            {
                return this.kierownik;
            }
            set
            {
                this.kierownik = value;
                OnChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Reports Kierownik as read-only when the current operator has the KierownikPrzyłącza
        /// feature.
        /// </summary>
        public bool IsReadOnlyKierownik()
        {
            return this.Context.Login.Operator.Features["KierownikPrzyłącza"];
        }
        public bool Aktywne { get; set; }


    }
}
