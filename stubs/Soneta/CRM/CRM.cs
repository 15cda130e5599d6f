// Stand-in for the ERP host: CRM — contractors and e-mail messages.
using Soneta.Business;

namespace Soneta.CRM
{
    public class CRMModule : Module
    {
        public static CRMModule GetInstance(ISessionable o) => o.Session.GetModule<CRMModule>();
        public KontrahentTable Kontrahenci => Tbl<KontrahentTable>("Kontrahenci");

        public class KontrahentTable : Table<Kontrahent>
        {
            public UniqueKey<Kontrahent> WgKodu => new UniqueKey<Kontrahent>(this, "Kod");
        }
    }

    public class Kontrahent : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public override string ToString() => Kod;
    }

    /// <summary>An e-mail message; its files are its Attachments.</summary>
    public class WiadomoscEmail : Row
    {
        public string Temat { get; set; }
    }
}
