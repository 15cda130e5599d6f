/*
 * A worker attached to a project budget item (PozycjaBudzProj) that lists what is linked to it and
 * compares issued materials against ZM documents. The links run through features: tasks through
 * ZadFazaBudżetu, and ZM trade documents through DokPozycjaBudżetu. The ZM view feeds WartoscZM,
 * OtwarteZM and the plan update, while GetPozycjeZM feeds both PozycjeZM and the materials
 * summary, which also draws on analytic descriptions. Pozycja and Cx are filled from the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Handel;
using Soneta.Core;
using Soneta.Types;
using Soneta.Ksiega;
using Soneta.Towary;
using Soneta.Magazyny;

[assembly: Worker(typeof(talsaDex.PozycjaBudzProjTalsaDexender), typeof(PozycjaBudzProj))]
namespace talsaDex
{
    public class PozycjaBudzProjTalsaDexender
    {
        [Context]
        public PozycjaBudzProj Pozycja { get; set; }
        [Context]
        public Context Cx { get; set; }
        /// <summary>
        /// Tasks whose ZadFazaBudżetu feature points at this item and whose definition symbol is
        /// PREMIA or KP.
        /// </summary>
        public View KartyPracy
        {
            get {                
                ZadaniaModule zd = ZadaniaModule.GetInstance(Pozycja.Session);
                RowCondition cond = new FieldCondition.Equal("Features.ZadFazaBudżetu", Pozycja) &
                    new RowCondition.Or(
                        new FieldCondition.Equal("Definicja.Symbol", "PREMIA"),
                        new FieldCondition.Equal("Definicja.Symbol", "KP")
                    );
                return zd.Zadania.WgDefinicja[cond].CreateView();
            }
        }
        /// <summary>
        /// Returns the first ZM document of this item that is still in the buffer, or null when
        /// there is none.
        /// </summary>
        public DokumentHandlowy OtwarteZM
        {
            get
            {
                RowCondition cond = new FieldCondition.Equal("Bufor",true);
                View v = this.ZM;
                v.Condition &= cond;
                foreach (DokumentHandlowy dok in v) {
                    if (dok.Bufor) return dok;    
                }
                return null;
            }
        }
        
        /// <summary>
        /// Trade documents of definition ZM whose DokPozycjaBudżetu feature points at this item; a
        /// new view is created on each read, so OtwarteZM can narrow its condition without
        /// affecting other callers.
        /// </summary>
        public View ZM
        {
            get
            {
                HandelModule hm = HandelModule.GetInstance(Pozycja.Session);
                RowCondition cond = new FieldCondition.Equal("Features.DokPozycjaBudżetu",Pozycja);
                View v = hm.DokHandlowe.WgDefinicja[hm.DefDokHandlowych.WgSymbolu["ZM"]][cond].CreateView();
                v.Condition &= cond;
                return v;
            }
        }
        /// <summary>
        /// Sum of the net totals over the ZM view, and 0 when no ZM document exists; for example,
        /// two documents of 300 and 200 net give 500.
        /// </summary>
        public decimal WartoscZM
        {
            get
            {
                decimal wartosc = 0 ;
                foreach (DokumentHandlowy d in this.ZM)
                {
                    wartosc += d.Suma.Netto;
                }
                return wartosc;            
            }
        }
        /// <summary>
        /// Marks the item as planned and writes WartoscZM as its planned cost through a
        /// PozycjaBudzProjInfoWorker.
        /// </summary>
        public void AktualizujPlanPozycji()
        {
            Pozycja.Planowana = true;
            PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
            worker.PozycjaBudzProj = Pozycja;            
            worker.PlanKwotaKoszt = (Currency)this.WartoscZM;
            
        }
        /// <summary>
        /// Lines of the ZM documents linked to the given item; being static, it is callable from
        /// GetZestawienieMaterialowList without an instance.
        /// </summary>
        public static View GetPozycjeZM(PozycjaBudzProj Pozycja)
        {
            HandelModule hm = HandelModule.GetInstance(Pozycja.Session);
            RowCondition cond = new FieldCondition.Equal("Dokument.Features.DokPozycjaBudżetu", Pozycja) &
                new FieldCondition.Equal("Dokument.Definicja", hm.DefDokHandlowych.WgSymbolu["ZM"]);
            View res =  hm.PozycjeDokHan.WgDokument[cond].CreateView();
            res.Condition &= cond;
            return res; 
        }
        public View PozycjeZM
        {
            get
            {
                return GetPozycjeZM(Pozycja);
            }
        }
        public bool isVisible
        {
            get { return true; }
        }

        public class ZestawienieMaterialow
        {
            public Towar Towar { get; set; }
            public Quantity Ilosc { get; set; }
            public Quantity IloscZM { get; set; }
            /// <summary>
            /// Positive when the ZM lists more than was issued: a ZM quantity of 10 and an issued
            /// quantity of 7 give 3.
            /// </summary>
            public Quantity Roznica { get { return IloscZM - Ilosc; } }
            public Currency Wartosc { get; set; }
        }
        /// <summary>
        /// Builds one row per good: quantities and values come from the analytic description
        /// elements of the item and all its subordinate items, and IloscZM comes from the item's ZM
        /// lines.
        /// </summary>
        public static List<ZestawienieMaterialow> GetZestawienieMaterialowList(PozycjaBudzProj Pozycja) 
        {
            Dictionary<Towar, ZestawienieMaterialow> slownik = new Dictionary<Towar,ZestawienieMaterialow>();
            // IDs of description elements already counted, so an element reached through more than
            // one item is added only once.
            List<int> sprawdzone = new List<int>();
            List<PozycjaBudzProj> listaPoz = new List<PozycjaBudzProj>();
            listaPoz.AddRange(Pozycja.PodrzedneWszystkie.ToList());
            listaPoz.Add(Pozycja);
            foreach (var poz in listaPoz)
            {
                foreach (ElemOpisuAnalitycznego oa in KsiegaModule.GetInstance(Pozycja.Session).OpisAnalityczny.WgPozycjaBudzProj[poz])
                {                   
                    if (!sprawdzone.Contains(oa.ID))
                    {
                        sprawdzone.Add(oa.ID);
                        // Only elements booked to this item's budget count, and only when their
                        // source is a line of a document whose definition has batch type
                        // MMagazynowyT or symbol KWPZ.
                        if (oa.IBudzetProjektu != null && oa.IBudzetProjektu.ID == Pozycja.BudzetProjektu.ID)
                        {
                            if (oa.Zrodlo is PozycjaDokHandlowego)
                            {
                                PozycjaDokHandlowego pdh = (PozycjaDokHandlowego)oa.Zrodlo;
                                if (pdh.Dokument.Definicja.TypPartiiMagazynowej == TypPartii.MMagazynowyT ||
                                    pdh.Dokument.Definicja.Symbol == "KWPZ"
                                    )
                                {
                                    if (!slownik.ContainsKey(pdh.Towar))
                                    {
                                        slownik.Add(pdh.Towar, new ZestawienieMaterialow());
                                        slownik[pdh.Towar].Towar = pdh.Towar;
                                    }
                                    // KWPZ lines add value without quantity, and the others add
                                    // both: an issue of 5 units worth 100 plus a KWPZ of 20 give
                                    // Ilosc 5 and Wartosc 120.
                                    if (pdh.Dokument.Definicja.Symbol != "KWPZ")
                                    {
                                        slownik[pdh.Towar].Ilosc += pdh.ZmianaIlości;
                                        slownik[pdh.Towar].Wartosc += oa.Kwota;
                                    }
                                    else
                                    {
                                        slownik[pdh.Towar].Wartosc += oa.Kwota;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Goods found only on ZM lines get a row with zero issued quantity and value.
            foreach (PozycjaDokHandlowego pdh in GetPozycjeZM(Pozycja))
            {
                if (!slownik.ContainsKey(pdh.Towar))
                {
                    slownik.Add(pdh.Towar, new ZestawienieMaterialow());
                    slownik[pdh.Towar].Towar = pdh.Towar;
                }

                slownik[pdh.Towar].IloscZM += pdh.Ilosc;
            }

            return slownik.Values.ToList();            
        }
        public List<ZestawienieMaterialow> ZestawienieMaterialowList
        {
            get
            {
                return GetZestawienieMaterialowList(Pozycja);
            }
        }
    }
}
