/*
 * A worker for lines of PROT protocol documents that ties each line to the budget item held in its
 * PozFazaProjektu feature. Read-only figures come from a new PozycjaBudzProjInfoWorker for that
 * item. PozycjaBudzetuWartSprzedazy and RozliczFaze write the line and then call UstalWartosc,
 * which keeps the line's first analytic description element in step: it is created when a value
 * appears, updated when the value changes and deleted when the value drops to zero.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Handel;

using Soneta.Core;
using Soneta.Types;
using Soneta.Ksiega;
using Soneta.Towary;

[assembly: Worker(typeof(talsaDex.PozycjaProtokuluExtender), typeof(PozycjaDokHandlowego))]
namespace talsaDex
{
    class PozycjaProtokuluExtender
    {
 

        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }
        #region Budzet
        [Context]
        public Context Cx { get; set; }

        /// <summary>
        /// The first analytic description element of the line; any exception while reading it gives
        /// null, which UstalWartosc treats as having no description.
        /// </summary>
        public ElemOpisuAnalitycznego PierwszyOpis
        {
            get
            {
                try
                {
                    return (ElemOpisuAnalitycznego)Pozycja.OpisAnalityczny.GetNext();
                }
                catch { return null; }
            }
        }
        public PozycjaBudzProj PozcjaBudzetu
        {
            get { return(PozycjaBudzProj)Pozycja.Features["PozFazaProjektu"]; }
        }
        [Caption("Wart. sp. wg harmonogramu")]
        public Currency PozycjaBudzetuPlan 
        { 
            get
            {
                PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                worker.PozycjaBudzProj = PozcjaBudzetu;
                return worker.PlanKwotaPrzychodNarast;
            }  
        }

        [Caption("Wart. sp. narastająco")]
        public Currency PozycjaBudzetuRealizacja
        {
            get
            {
                PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                worker.PozycjaBudzProj = PozcjaBudzetu;
                return worker.RealizacjaKwotaPrzychodNarast;
            }
        }
        [Caption("Procent sprzedaży")]
        public Percent PozycjaBudzetuProcent
        {
            get
            {
                PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                worker.PozycjaBudzProj = PozcjaBudzetu;
                return worker.RealizacjaPrzychodNarastProcent;
            }
        }  
        /// <summary>
        /// Cumulative realized sales minus this line's value, that is, what earlier protocols
        /// realized: 600 cumulative with 200 on this line gives 400.
        /// </summary>
        [Caption("Wart. sp. wg popprzednich protokołów")]
        public Currency PozycjaBudzetuRealizacjaWgPoprzednich
        {
            get
            {
                PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                worker.PozycjaBudzProj = PozcjaBudzetu;
                return worker.RealizacjaKwotaPrzychodNarast - PozycjaBudzetuWartSprzedazy;
            }
        }
        /// <summary>
        /// Share of the plan realized by earlier protocols, and 0 when the plan is 0: 400 against a
        /// plan of 1000 gives 0.4.
        /// </summary>
        [Caption("Wart. sp. wg popprzednich protokołów")]
        public Percent PozycjaBudzetuRealizacjaWgPoprzednichProcent
        {
            get
            {
                if (this.PozycjaBudzetuPlan.Value != 0)
                    return new Percent(this.PozycjaBudzetuRealizacjaWgPoprzednich.Value / this.PozycjaBudzetuPlan.Value);
                else
                    return Percent.Zero;
            }
            
        }
        [Caption("Wart sprzedaży w okres. rozlicz.")]
        public Currency PozycjaBudzetuWartSprzedazy
        {
            get {
                return Pozycja.WartoscCy;
            }
            set {
                Pozycja.WartoscCy = value;
                this.UstalWartosc();
            }
        }
        /// <summary>
        /// The amount follows the line's ZmianaNetto, while WartoscCy only decides whether a
        /// description should exist.
        /// </summary>
        private void UstalWartosc()
        {
            if (Pozycja.WartoscCy.Value != 0)
            {
                if (this.PierwszyOpis == null)
                {
                    // A line without a budget item gets no description.
                    if (PozcjaBudzetu == null)
                    {
                        return;
                    }
                    // The new element is added to the description table first. It is then bound to
                    // the item's budget and to the item, takes the net change as its amount, takes
                    // the line quantity only when the item settles quantities, and uses the item
                    // symbol as both Symbol and Wymiar.
                    ElemOpisuAnalitycznego oa = new ElementOpisuZrodla ( Pozycja );
                    KsiegaModule.GetInstance(Pozycja.Session).OpisAnalityczny.AddRow(oa);
                    oa.IBudzetProjektu = PozcjaBudzetu.BudzetProjektu;
                    oa.PozycjaBudzProj = PozcjaBudzetu;
                    oa.Kwota = Pozycja.ZmianaNetto;
                    if (oa.PozycjaBudzProj.RozliczanieIlosci)
                    {
                        oa.Ilosc = Pozycja.Ilosc;
                    }
                    oa.Symbol = oa.PozycjaBudzProj.SymbolPozycji;
                    oa.Wymiar = oa.Symbol;
                }
                else
                {
                    this.PierwszyOpis.Kwota = this.Pozycja.ZmianaNetto;
                }
            }
            else
            {
                // A zero value removes only the first description element, and a line without one
                // is left as it is.
                if (this.PierwszyOpis != null)
                {
                    this.PierwszyOpis.Delete();
                }

            }
        }
        /// <summary>
        /// This line's value as a share of the plan, and 0 when the plan is 0.
        /// </summary>
        [Caption("Wart sprzedaży w okres. rozlicz.")]
        public Percent PozycjaBudzetuWartSprzedazyProcent
        {
            get
            {
                if (this.PozycjaBudzetuPlan.Value != 0)
                    return new Percent(this.PozycjaBudzetuWartSprzedazy.Value / this.PozycjaBudzetuPlan.Value);
                else
                    return Percent.Zero;
            }

        }
        #endregion

        #region Ilosc
        /// <summary>
        /// Reads as ticked when the line quantity is non-zero; setting it writes a quantity of 1 or
        /// 0 and then refreshes the description from the line's current value.
        /// </summary>
        public bool RozliczFaze
        {
            get
            {
                return Pozycja.Ilosc.Value != 0;
                
            }
            set 
            {
                if (value)
                {
                    Pozycja.Ilosc = new Quantity(1.00);
                    this.UstalWartosc();
                }
                else
                {
                    Pozycja.Ilosc = Quantity.Zero;
                    this.UstalWartosc();
                }  
            }
        }
        #endregion
        /// <summary>
        /// Shown only on lines of documents whose definition symbol is PROT.
        /// </summary>
        public bool isVisible
        {
            get
            {
                return this.Pozycja.Dokument.Definicja.Symbol == "PROT";
            }
        }
    }
}
