// Stand-in for the ERP host: CRM documents, the links of tasks to documents.
using Soneta.Business;
using Soneta.Core;
using Soneta.Types;

namespace Soneta.Zadania
{
    public class DokumentCRMTable : Table<DokumentCRM>
    {
        public Key<DokumentCRM> WgDokument => new Key<DokumentCRM>(this, "Dokument");
    }

    public class DokumentCRM : Row
    {
        public Zadanie Zadanie { get; set; }
        public IDokumentCRM Dokument { get; set; }
        public RodzajDokCRM RodzajDokCRM { get; set; }
        public bool Domyslny { get; set; }
        public KopiowanieDokCRM KopiowanieDokCRM { get; set; }
        public SumowanieWartosciCRM SumowanieWartosci { get; set; }
        /// <summary>The value counted for a document that is neither a trade nor a register document.</summary>
        public Currency Wartosc { get; set; }
    }
}
