/*
 * Registers a folder view that lists tasks of definition PRZY, filtered by a PrzZlecParams kept in
 * the context. InitContext adds the parameters once, with that definition symbol and the default
 * flag. CreateView reads them back and builds the list through ViewCreate, which is public and
 * takes the definition symbol as an argument.
 */
using Soneta.Business;
using Soneta.Kasa;
using System.Collections.Generic;
using Soneta.Kadry;
using Soneta.Zadania;
using Soneta.Ksiega;
using Soneta.Types;
using Soneta.Business.UI;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.CRM;

[assembly: FolderView(typeof(talsaDex.PrzylaczaZleceniaCRMViewInfo))]
namespace talsaDex
{
    internal class PrzylaczaZleceniaCRMViewInfo : ViewInfo
    {
        public PrzylaczaZleceniaCRMViewInfo()
        {
            this.ResourceName = @"PrzylaczaZlecenia";
            this.InitContext += new ContextEventHandler(this.PrzylaczaZleceniaViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(this.PrzylaczaZleceniaViewInfo_CreateView);
        }
        private void PrzylaczaZleceniaViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd<PrzZlecParams>(() => new PrzZlecParams(args.Context, DEF_ZAD));
        }
        private void PrzylaczaZleceniaViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {


            PrzZlecParams pars = (PrzZlecParams)args.Context[typeof(PrzZlecParams)];
            // When there are no parameters, args.View is left unset.
            if (pars == null) return;

            args.View = ViewCreate(pars, DEF_ZAD);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;
            args.View.AllowUpdate = true;
        }


        public static Soneta.Business.View ViewCreate(PrzZlecParams pars, string DEF)
        {
            ZadaniaModule zad = ZadaniaModule.GetInstance(pars.Context);
            DefZadania defZlec = zad.DefZadan.WgSymbolu[DEF];
            View zlec = zad.Zadania.WgDefinicja[defZlec].CreateView();


            // PrzZlecParams starts with Okres set to FromTo.All, which is not Empty. By default,
            // then, a DataOd condition covering the whole range is added.
            if (pars.Okres != FromTo.Empty)
            {
                zlec.Condition = zlec.Condition & new FieldCondition.Contain("DataOd", pars.Okres);
            }
            if (pars.Stan != null)
            {
                zlec.Condition = zlec.Condition & new FieldCondition.Equal("StanZadania", pars.Stan);
            }
            if (pars.Kontrakt != null)
            {
                zlec.Condition = zlec.Condition & new FieldCondition.Equal("Projekt", pars.Kontrakt);
            }
            if (pars.Kierownik != null)
            {
                // The manager filter compares the Prowadzacy of the task's KontraktAlvetix
                // feature, not a field of the task itself.
                zlec.Condition = zlec.Condition & new FieldCondition.Equal("Features.KontraktAlvetix.Prowadzacy", pars.Kierownik);
            }
            // New rows are created through MyNewPrzylaczaZleceniaAttribute with the same
            // definition symbol that the list uses.
            zlec.NewRows = new NewRowAttribute[] { new MyNewPrzylaczaZleceniaAttribute("Przyłącze-Zlecenie", DEF) };
            return zlec;
        }

        public static string DEF_ZAD = "PRZY";
    }
}
