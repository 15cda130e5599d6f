// Stand-in for the ERP host: the services the host calls on trade documents and their arguments.
namespace Soneta.Handel
{
    /// <summary>Called by the host on changes of a document; ZmianaStanu when it is approved.</summary>
    public interface IZmianaDokumentuHandlowego
    {
        void ZmianaStanu(ZmianaStanuDokumentuHandlowegoArgs args);
        void WyliczenieCenyPozycji(WyliczenieCenyPozycjiDokumentuArgs args);
        void Zatwierdzanie(ZmianaDokumentuHandlowegoArgs args);
        void Zatwierdzony(ZmianaDokumentuHandlowegoArgs args);
        void ZmianaPłatności(ZmianaDokumentuHandlowegoArgs args);
        void ZmianaPozycji(ZmianaPozycjiDokumentuArgs args);
        void ZmianaWartości(ZmianaDokumentuHandlowegoArgs args);
    }

    public class ZmianaStanuDokumentuHandlowegoArgs
    {
        public ZmianaStanuDokumentuHandlowegoArgs(DokumentHandlowy dokument, StanDokumentuHandlowego przed, StanDokumentuHandlowego nowy)
        {
            Dokument = dokument;
            PrzedZmianą = przed;
            NowyStan = nowy;
        }
        public DokumentHandlowy Dokument { get; }
        public StanDokumentuHandlowego PrzedZmianą { get; }
        public StanDokumentuHandlowego NowyStan { get; }
    }

    public class ZmianaDokumentuHandlowegoArgs { public bool Edycja { get; } }
    public class ZmianaPozycjiDokumentuArgs { }
    public class WyliczenieCenyPozycjiDokumentuArgs { }

    /// <summary>Called by the host when a document (KasujDokument before, DokumentSkasowany after) or a line is deleted.</summary>
    public interface IKasowanieDokumentuHandlowego
    {
        void KasujDokument(KasowanieDokumentuHandlowegoArgs args);
        void DokumentSkasowany(KasowanieDokumentuHandlowegoArgs args);
        void KasujPozycje(KasowaniePozycjiDokumentuArgs args);
        void PozycjaSkasowana(KasowaniePozycjiDokumentuArgs args);
    }

    public class KasowanieDokumentuHandlowegoArgs
    {
        public KasowanieDokumentuHandlowegoArgs(DokumentHandlowy dokument) { Dokument = dokument; }
        public DokumentHandlowy Dokument { get; }
    }

    public class KasowaniePozycjiDokumentuArgs
    {
        public KasowaniePozycjiDokumentuArgs(PozycjaDokHandlowego pozycja) { Pozycja = pozycja; }
        public PozycjaDokHandlowego Pozycja { get; }
    }
}
