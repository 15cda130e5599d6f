// Stand-in for the ERP host: Core — what CRM documents and budgets are built on.
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Core
{
    /// <summary>A document that can be linked to a task as a CRM document.</summary>
    public interface IDokumentCRM { }

    /// <summary>What a project budget can belong to.</summary>
    public interface IBudzetowany { }

    /// <summary>How a CRM document's value counts towards its task.</summary>
    public enum SumowanieWartosciCRM { Nie, Koszty, Przychody }
    public enum RodzajDokCRM { Powiązany }
    public enum KopiowanieDokCRM { NieKopiuj }

    /// <summary>A register document (e.g. a purchase invoice entry) with its net value.</summary>
    public class DokEwidencji : Row, IDokumentCRM
    {
        public Currency WartoscNetto { get; set; }
    }
}
