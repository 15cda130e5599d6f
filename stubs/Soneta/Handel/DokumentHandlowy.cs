// Stand-in for the ERP host: the trade document (DokumentHandlowy), its state, sums, description and delivery.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Magazyny;
using Soneta.Types;

namespace Soneta.Handel
{
    public class DokumentHandlowy : Row, IDokumentCRM
    {
        OpisDokumentu opis = "";
        HandelModule Module => HandelModule.GetInstance(this);

        public DefDokHandlowego Definicja { get; set; }
        public Magazyn Magazyn { get; set; }
        public Kontrahent Kontrahent { get; set; }
        public Kontrahent Odbiorca { get; set; }
        public Row OsobaKontrahenta { get; set; }
        /// <summary>Given on adding as symbol/number within the definition/year, e.g. "ROZ/3/2026".</summary>
        public string NumerPelnyZapisany { get; set; }
        public string Numer => NumerPelnyZapisany;
        public Date Data { get; set; }
        public Date DataOperacji { get; set; }
        public StanDokumentuHandlowego Stan { get; set; }
        /// <summary>Assigning copies the text, so two documents never share one description.</summary>
        public OpisDokumentu Opis { get => opis; set => opis = new OpisDokumentu(value?.ToString()); }
        public DostawaDokumentu Dostawa { get; } = new DostawaDokumentu();

        public bool Bufor => Stan == StanDokumentuHandlowego.Bufor;
        public KategoriaHandlowa Kategoria => Definicja?.Kategoria ?? KategoriaHandlowa.Inna;
        public SubTable Pozycje => Module.PozycjeDokHan.WgDokument[this];
        /// <summary>The lines' net change: their value, for a correction the difference it makes.</summary>
        public SumaDokumentu Suma => new SumaDokumentu(Pozycje.Cast<PozycjaDokHandlowego>().Aggregate(Currency.Zero, (s, p) => s + p.ZmianaNetto));
        public Relacje<DokumentHandlowy> Podrzędne => new Relacje<DokumentHandlowy>(Module.RelacjeHandlowe, this, true);
        public Relacje<DokumentHandlowy> Nadrzędne => new Relacje<DokumentHandlowy>(Module.RelacjeHandlowe, this, false);
        public IEnumerable<DokumentHandlowy> DokumentyKorygujące => Podrzędne.Wg(TypRelacjiHandlowej.Korekta);

        /// <summary>Approves the document, then tells every registered IZmianaDokumentuHandlowego.</summary>
        public void Zatwierdz()
        {
            var args = new ZmianaStanuDokumentuHandlowegoArgs(this, Stan, StanDokumentuHandlowego.Zatwierdzony);
            Stan = StanDokumentuHandlowego.Zatwierdzony;
            foreach (var s in Host.Services<IZmianaDokumentuHandlowego>()) s.ZmianaStanu(args);
        }

        protected internal override void OnAdded()
        {
            if (Data.IsEmpty) Data = Session.Login.CurrentDate;
            NumerPelnyZapisany ??= Definicja?.Symbol + "/" + Module.DokHandlowe.WgDefinicja[Definicja].Count + "/" + Data.Year;
        }

        protected internal override void OnDeleting()
        {
            foreach (var s in Host.Services<IKasowanieDokumentuHandlowego>()) s.KasujDokument(new KasowanieDokumentuHandlowegoArgs(this));
            foreach (var p in Pozycje.Cast<Row>().ToList()) p.Delete();
        }

        protected internal override void OnDeleted()
        {
            Relacje<DokumentHandlowy>.Usun(Module.RelacjeHandlowe, this);
            foreach (var s in Host.Services<IKasowanieDokumentuHandlowego>()) s.DokumentSkasowany(new KasowanieDokumentuHandlowegoArgs(this));
        }

        public override string ToString() => NumerPelnyZapisany ?? base.ToString();
    }

    /// <summary>A document's description: text that lines can be added to.</summary>
    public class OpisDokumentu
    {
        public OpisDokumentu(string text) { Text = text ?? ""; }
        public string Text { get; private set; }
        public void Add(string line) => Text = Text.Length == 0 ? line : Text + "\n" + line;
        public static implicit operator OpisDokumentu(string text) => new OpisDokumentu(text);
        public static OpisDokumentu Parse(string text) => new OpisDokumentu(text);
        public override string ToString() => Text;
    }

    public class DostawaDokumentu
    {
        public Date Termin { get; set; }
        public override string ToString() => Termin.ToString();
    }

    public struct SumaDokumentu
    {
        public SumaDokumentu(Currency netto) { NettoCy = netto; }
        public Currency NettoCy { get; }
        public decimal Netto => NettoCy.Value;
        public override string ToString() => NettoCy.ToString();
    }
}
