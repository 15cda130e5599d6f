// Stand-in for the ERP host: the relations service that makes child documents of documents.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Produkcja;
using Soneta.Towary;

[assembly: Service(typeof(IRelacjeService), typeof(RelacjeService))]

namespace Soneta.Handel.RelacjeDokumentow.Api
{
    public class HandlerSet
    {
        /// <summary>Chooses the materials of the parent's products' technologies; without it the parent's lines are copied.</summary>
        public Action<DokumentDocelowy> WybierzSurowceTechnologiiCallback { get; set; }
    }

    public interface IRelacjeService
    {
        /// <summary>One new child document of definition <paramref name="symbol"/> for each parent, related by <paramref name="typ"/> (null: OdbiórZObsłudzeLogistyczną).</summary>
        DokumentHandlowy[] NowyPodrzednyIndywidualny(DokumentHandlowy[] nadrzedne, string symbol, TypRelacjiHandlowej? typ, HandlerSet handlers);
    }

    class RelacjeService : IRelacjeService
    {
        public DokumentHandlowy[] NowyPodrzednyIndywidualny(DokumentHandlowy[] nadrzedne, string symbol, TypRelacjiHandlowej? typ, HandlerSet handlers)
        {
            var t = typ ?? TypRelacjiHandlowej.OdbiórZObsłudzeLogistyczną;
            var wynik = new List<DokumentHandlowy>();
            foreach (var nad in nadrzedne)
            {
                var hm = HandelModule.GetInstance(nad);
                using (var tr = nad.Session.Logout(true))
                {
                    var dok = new DokumentHandlowy { Definicja = hm.DefDokHandlowych.WgSymbolu[symbol], Magazyn = nad.Magazyn, Kontrahent = nad.Kontrahent };
                    hm.DokHandlowe.AddRow(dok);
                    hm.RelacjeHandlowe.AddRow(new RelacjaHandlowa { Typ = t, Nadrzedny = nad, Podrzedny = dok });
                    var linie = nad.Pozycje.Cast<PozycjaDokHandlowego>().ToList();
                    if (handlers?.WybierzSurowceTechnologiiCallback == null)
                        foreach (var p in linie) Dodaj(hm, dok, p, p.Towar, p.Ilosc, t);
                    else
                    {
                        var docelowy = new DokumentDocelowy(nad, dok);
                        handlers.WybierzSurowceTechnologiiCallback(docelowy);
                        foreach (var w in docelowy.Wybrane)
                            Dodaj(hm, dok, linie.First(p => p.Towar == w.Key.Produkt), w.Key.Towar, w.Value, t);
                    }
                    tr.CommitUI();
                    wynik.Add(dok);
                }
            }
            return wynik.ToArray();
        }

        static void Dodaj(HandelModule hm, DokumentHandlowy dok, PozycjaDokHandlowego nad, Towar towar, Quantity ilosc, TypRelacjiHandlowej typ)
        {
            var p = new PozycjaDokHandlowego(dok) { Towar = towar, Ilosc = ilosc };
            hm.PozycjeDokHan.AddRow(p);
            hm.RelacjePozycji.AddRow(new RelacjaPozycjiHandlowej { Typ = typ, Nadrzedny = nad, Podrzedny = p });
        }
    }
}
