/*
 * A worker on PozycjaDokHandlowego exposes a "Przyłącz" task. Its getter walks the CRM document
 * links of the line's document and returns the task of the first link whose task has definition
 * "PRZY", or null. GetListPrzylacz offers every task of that definition.
 * MyNewPrzylaczaZleceniaAttribute is a default new-row attribute that puts a task definition,
 * found by symbol, into the new row's context.
 */
using Soneta.Kadry;
using Soneta.Zadania;
using Soneta.Handel;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.Zadania.Budzetowanie;
using Soneta.Towary;
using Soneta.Types;

[assembly: Worker(typeof(talsaDex.AlvetixPozycjaExtender), typeof(PozycjaDokHandlowego))]
namespace talsaDex
{
    class AlvetixPozycjaExtender:ISessionable
    {
        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }

        [Context]
        public Context Cx { get; set; }
        /// <summary>
        /// The session comes from the line, so Pozycja must be set before Session or the lookups
        /// are used.
        /// </summary>
        public Session Session
        {
            get { return Pozycja.Session; }
        }

        [Caption("Przyłącz")]
        public Zadanie Przylacz
        {
            get
            {

                ZadaniaModule zm = ZadaniaModule.GetInstance(this.Session);


                // The condition narrows the links by definition symbol, and the loop checks the
                // symbol again before returning the first match.
                RowCondition r = new FieldCondition.Equal("Zadanie.Definicja.Symbol", "PRZY");

                foreach (DokumentCRM d in zm.DokumentyCRM.WgDokument[Pozycja.Dokument][r])
                {
                    if (d.Zadanie.Definicja.Symbol == "PRZY")
                    {
                        return d.Zadanie;
                    }
                }

                return null;
            }
            // Assigned values are discarded; the getter always recomputes the task from the
            // document's links.
            set { }
        }

        public object GetListPrzylacz()
        {

            ZadaniaModule zm = ZadaniaModule.GetInstance(this.Session);

            // Lists every task of definition "PRZY", not only those linked to this document.
            return zm.Zadania.WgDefinicja[zm.DefZadan.WgSymbolu["PRZY"]];
        }
    }

    public class MyNewPrzylaczaZleceniaAttribute : NewRowAttribute
    {
        string symbol;
        public MyNewPrzylaczaZleceniaAttribute(string nazwa, string symbol)
            : base(nazwa, typeof(Zadanie))
        {
            this.symbol = symbol;
            this.Default = true;
        }
        public override void InitContext(Context context)
        {
            base.InitContext(context);
            context.Set(ZadaniaModule.GetInstance(context.Session).DefZadan.WgSymbolu[symbol]);
        }
    }

}
