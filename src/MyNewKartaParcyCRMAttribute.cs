/*
 * A new-row attribute, marked as default, that creates Zadanie rows; when the row's context is set
 * up it looks up the task definition by the symbol given to the constructor and places it in the
 * context.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Zadania;

namespace talsaDex
{
    public class MyNewKartaParcyCRMAttribute : NewRowAttribute
    {
        string symbol;
        public MyNewKartaParcyCRMAttribute(string nazwa, string symbol)
            : base(nazwa, typeof(Zadanie))
        {
            this.symbol = symbol;
            Default = true;
        }

        public override void InitContext(Context context)
        {
            base.InitContext(context);
            ZadaniaModule zm = ZadaniaModule.GetInstance(context.Session);
            DefZadania def = zm.DefZadan.WgSymbolu[symbol];
            context.Set(def);

        }

    }
}
