// Stand-in for the ERP host: Kasa — bank transfers.
using Soneta.Business;

namespace Soneta.Kasa
{
    /// <summary>A bank transfer; the add-on stores its transmission date as a feature.</summary>
    public class Przelew : Row { }
}
