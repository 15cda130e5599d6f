// Stand-in for the ERP host: a trade document line (PozycjaDokHandlowego): price, quantity, value, corrections.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Ksiega;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Handel
{
    /// <summary>
    /// Its value is Cena × Ilosc (a new line has quantity 1 and its product's price), or a WartoscCy
    /// set outright, which holds until Cena is set again. A correction line (the child of a line by
    /// TypRelacjiHandlowej.Korekta) holds the values after correction; ZmianaNetto/ZmianaIlości are
    /// what it changes.
    /// </summary>
    public class PozycjaDokHandlowego : Row
    {
        Towar towar;
        DoubleCy cena;
        Currency? wartosc;
        HandelModule Module => HandelModule.GetInstance(this);

        public PozycjaDokHandlowego() { }
        public PozycjaDokHandlowego(DokumentHandlowy dokument) { Dokument = dokument; }

        public DokumentHandlowy Dokument { get; set; }
        /// <summary>Setting the product on an added line takes its price.</summary>
        public Towar Towar
        {
            get => towar;
            set { towar = value; if (State != RowState.Detached) Cena = value?.Cena ?? default; }
        }
        public DoubleCy Cena { get => cena; set { cena = value; wartosc = null; } }
        public Quantity Ilosc { get; set; } = new Quantity(1);
        public Currency WartoscCy
        {
            get => wartosc ?? new Currency(Math.Round((decimal)Cena.Value * (decimal)Ilosc.Value, 2), Cena.Symbol);
            set => wartosc = value;
        }
        public string PełnaNazwa { get; set; }
        /// <summary>The line the goods come from.</summary>
        public PozycjaDokHandlowego Dostawa { get; set; }

        public decimal Wartość => WartoscCy.Value;
        public Currency NettoCy => WartoscCy;
        public Relacje<PozycjaDokHandlowego> Podrzędne => new Relacje<PozycjaDokHandlowego>(Module.RelacjePozycji, this, true);
        public Relacje<PozycjaDokHandlowego> Nadrzędne => new Relacje<PozycjaDokHandlowego>(Module.RelacjePozycji, this, false);
        PozycjaDokHandlowego Korygowana => Nadrzędne[TypRelacjiHandlowej.Korekta];
        public Currency ZmianaNetto => NettoCy - (Korygowana?.NettoCy ?? Currency.Zero);
        public Quantity ZmianaIlości => Ilosc - (Korygowana?.Ilosc ?? Quantity.Zero);
        public SubTable OpisAnalityczny => KsiegaModule.GetInstance(this).OpisAnalityczny.WgZrodlo[this];

        protected internal override void OnAdded()
        {
            if (towar != null && cena == default) Cena = towar.Cena;
        }

        protected internal override void OnDeleting()
        {
            foreach (var s in Host.Services<IKasowanieDokumentuHandlowego>()) s.KasujPozycje(new KasowaniePozycjiDokumentuArgs(this));
        }

        protected internal override void OnDeleted()
        {
            foreach (var o in OpisAnalityczny.Cast<Row>().ToList()) o.Delete();
            Relacje<PozycjaDokHandlowego>.Usun(Module.RelacjePozycji, this);
            foreach (var s in Host.Services<IKasowanieDokumentuHandlowego>()) s.PozycjaSkasowana(new KasowaniePozycjiDokumentuArgs(this));
        }
    }
}
