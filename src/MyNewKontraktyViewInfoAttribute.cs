using System;
using Soneta.Business;
using Soneta.Zadania;

namespace talsaDex
{
    /// <summary>
    /// A "new row" entry that creates a Projekt with the project definition of the given symbol
    /// already set in the context.
    /// </summary>
    public class MyNewKontraktyViewInfoAttribute : NewRowAttribute
    {
        private String symbol;
        public MyNewKontraktyViewInfoAttribute(String nazwa, String symbol) : base(nazwa, typeof(Projekt))
        {
            this.symbol = symbol;
            Default = true;
        }

        public override void InitContext(Context context)
        {
            base.InitContext(context);
            // The definition is looked up by symbol when the context is initialised, so the symbol
            // must exist among the project definitions.
            context.Set(ZadaniaModule.GetInstance(context.Session).DefProjektow.WgSymbolu[symbol]);
        }

    }
}
