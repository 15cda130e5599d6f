// Stand-in for the ERP host: production technologies (PozycjaTechn) and choosing their materials for a new document.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Towary;

namespace Soneta.Produkcja
{
    public enum RodzajPozycjiTechn { Surowiec, Produkt }

    public class ProdukcjaModule : Module
    {
        public static ProdukcjaModule GetInstance(ISessionable o) => o.Session.GetModule<ProdukcjaModule>();
        public PozycjeTechnTable PozycjeTechn => Tbl<PozycjeTechnTable>("PozycjeTechn");

        public class PozycjeTechnTable : Table<PozycjaTechn>
        {
            public Key<PozycjaTechn> WgProdukt => new Key<PozycjaTechn>(this, "Produkt");
        }
    }

    /// <summary>One line of a product's technology: Ilosc of Towar per unit of Produkt.</summary>
    public class PozycjaTechn : Row
    {
        public Towar Produkt { get; set; }
        public Towar Towar { get; set; }
        public Quantity Ilosc { get; set; }
        public RodzajPozycjiTechn Rodzaj { get; set; }
    }

    /// <summary>A document being made from a parent (Zrodlo): the technology lines of the parent's products and those chosen.</summary>
    public class DokumentDocelowy
    {
        internal DokumentDocelowy(DokumentHandlowy zrodlo, DokumentHandlowy dokument) { Zrodlo = zrodlo; Dokument = dokument; }
        public DokumentHandlowy Zrodlo { get; }
        public DokumentHandlowy Dokument { get; }
        public IEnumerable<PozycjaTechn> PozycjeTechnologii => Zrodlo.Pozycje.Cast<PozycjaDokHandlowego>().Select(p => p.Towar).Distinct()
            .SelectMany(t => ProdukcjaModule.GetInstance(Dokument).PozycjeTechn.WgProdukt[t].Cast<PozycjaTechn>()).ToList();
        internal Dictionary<PozycjaTechn, Quantity> Wybrane { get; } = new Dictionary<PozycjaTechn, Quantity>();
    }
}

namespace Soneta.Produkcja.DokumentDocelowyWorkers
{
    /// <summary>Chooses a technology line (Row) of the Docelowy document, with the quantity to take.</summary>
    public class WybieraniePozycjiTechnologiiWorker
    {
        public DokumentDocelowy Docelowy { get; set; }
        public PozycjaTechn Row { get; set; }

        public bool Wybrana
        {
            get => Docelowy.Wybrane.ContainsKey(Row);
            set { if (!value) Docelowy.Wybrane.Remove(Row); else if (!Wybrana) Docelowy.Wybrane[Row] = Pozostalo; }
        }
        public Quantity Ilosc { get => Docelowy.Wybrane.GetValueOrDefault(Row); set => Docelowy.Wybrane[Row] = value; }

        /// <summary>What the parent's lines of the product need of the material, less what their child lines already hold.</summary>
        public Quantity Pozostalo
        {
            get
            {
                var linie = Docelowy.Zrodlo.Pozycje.Cast<PozycjaDokHandlowego>().Where(p => p.Towar == Row.Produkt).ToList();
                return new Quantity(linie.Sum(p => p.Ilosc.Value * Row.Ilosc.Value)
                    - linie.SelectMany(p => p.Podrzędne.Wg(null)).Where(p => p.Towar == Row.Towar).Sum(p => p.Ilosc.Value));
            }
        }

        /// <summary>Stock of the material in the new document's warehouse: approved lines by their definition's KierunekMagazynu.</summary>
        public Quantity Stan => new Quantity(HandelModule.GetInstance(Row).PozycjeDokHan.WgTowar[Row.Towar].Cast<PozycjaDokHandlowego>()
            .Where(p => !p.Dokument.Bufor && p.Dokument.Magazyn == Docelowy.Dokument.Magazyn)
            .Sum(p => p.Dokument.Definicja.KierunekMagazynu * p.Ilosc.Value));
    }
}
