// Stand-in for the ERP host: devices, device types and used devices (a task's device rows).
using Soneta.Business;
using Soneta.Business.App;

namespace Soneta.Zadania
{
    public enum RodzajUrzadzenia { Urzadzenie }

    public class UrzadzenieTable : Table<Urzadzenie>
    {
        public UniqueKey<Urzadzenie> WgIdent => new UniqueKey<Urzadzenie>(this, "Identyfikator");
    }

    public class UrzadzenieUzyteTable : Table<UrzadzenieUzyte>
    {
        public Key<UrzadzenieUzyte> WgUrzadzenie => new Key<UrzadzenieUzyte>(this, "Urzadzenie");
    }

    public class TypUrzadzeniaTable : Table<TypUrzadzenia>
    {
        public UniqueKey<TypUrzadzenia> wgSymbol => new UniqueKey<TypUrzadzenia>(this, "Symbol");
    }

    public class TypUrzadzenia : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public override string ToString() => Symbol;
    }

    public class Urzadzenie : Row
    {
        public Urzadzenie() { }
        public Urzadzenie(RodzajUrzadzenia rodzaj) { RodzajUrzadzenia = rodzaj; }
        public RodzajUrzadzenia RodzajUrzadzenia { get; set; }
        public TypUrzadzenia TypUrzadzenia { get; set; }
        public string Identyfikator { get; set; }
        public string Nazwa { get; set; }
        public Operator Serwisant { get; set; }
        public override string ToString() => Identyfikator;
    }

    /// <summary>A device used by a task, with its own state (made when the task's Urzadzenie is set).</summary>
    public class UrzadzenieUzyte : Row
    {
        public Zadanie Zadanie { get; set; }
        public Urzadzenie Urzadzenie { get; set; }
        public StanZadania StanZadania { get; set; }
    }
}
