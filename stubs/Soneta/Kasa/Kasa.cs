// Stand-in for the ERP host: Kasa — bank transfers.
using Soneta.Business;

namespace Soneta.Kasa
{
    public class KasaModule : Module
    {
        public static KasaModule GetInstance(ISessionable o) => o.Session.GetModule<KasaModule>();
        public Table<Przelew> Przelewy => Tbl<Table<Przelew>>("Przelewy");
    }

    /// <summary>A bank transfer; the add-on stores its transmission date as a feature.</summary>
    public class Przelew : Row { }
}
