/*
 * Registers the "PrzylaczaZleceniaPodwykonawcy" folder view of tasks with definition PRZY.
 * InitContext places a PrzZlecParams for that definition in the context. CreateView builds a view
 * from it with new, edit and update disabled. The filters come from the parameters and from the
 * logged-in operator's Podwykonawca feature.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.CRM;


[assembly: FolderView(typeof(talsaDex.PrzylaczaZleceniaPodwykonawcyCRMViewInfo))]
namespace talsaDex
{
    class PrzylaczaZleceniaPodwykonawcyCRMViewInfo : ViewInfo
    {

        /// <summary>
        /// The same symbol is passed to the parameters object and to ViewCreate.
        /// </summary>
        public static String DEF_ZAD = "PRZY";

        public PrzylaczaZleceniaPodwykonawcyCRMViewInfo()
        {
            ResourceName = "PrzylaczaZleceniaPodwykonawcy";
            InitContext += new ContextEventHandler(PrzylaczaZleceniaPodwykonawcyViewInfo_InitContext);
            CreateView += new CreateViewEventHandler(PrzylaczaZleceniaPodwykonawcyViewInfo_CreateView);
        }

  
        void PrzylaczaZleceniaPodwykonawcyViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd<PrzZlecParams>(() => new PrzZlecParams(args.Context, DEF_ZAD, true));
        }

        void PrzylaczaZleceniaPodwykonawcyViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            PrzZlecParams pars = (PrzZlecParams)args.Context[typeof(PrzZlecParams)];
            

            // Without parameters no view is assigned.
            if (pars == null) return;

            args.View = ViewCreate(pars, DEF_ZAD);
            args.View.AllowNew = false;
            args.View.AllowEdit = false;
            args.View.AllowUpdate = false;
        }

        public static View ViewCreate(PrzZlecParams pars, String DEF)
        {
            DefZadania def;

            ZadaniaModule m = ZadaniaModule.GetInstance(pars.Context);
            def = m.DefZadan.WgSymbolu[DEF];

            // The view starts from the tasks of the given definition only.
            SubTable przyklady = m.Zadania.WgDefinicja[def];
            View view = przyklady.CreateView();
            // The active filter is always applied. The period, state and contract filters apply
            // only when they are set.
            view.Condition &= new FieldCondition.Equal("Aktywny", pars.Aktywne);
            if (pars.Okres != FromTo.Empty)
            {
                view.Condition &= new FieldCondition.Contain("DataOd", pars.Okres);
            }
            if (pars.Stan != null)
            {
                view.Condition &= new FieldCondition.Equal("StanZadania", pars.Stan);
            }

            if (pars.Kontrakt != null)
            {
                view.Condition &= new FieldCondition.Equal("Projekt", pars.Kontrakt);
            }

            // When the logged-in operator's Podwykonawca feature holds a contractor, only tasks
            // whose ZadWykonawca feature has that contractor's ID are listed. Operators without it
            // see every task of the definition.
            Kontrahent podw = (Kontrahent)pars.Session.Login.Operator.Features["Podwykonawca"];

            if (podw != null)
            {
                view.Condition &= new FieldCondition.Equal("Features.ZadWykonawca.ID", podw.ID);
            }

            // The new row entry is built for the same definition symbol.
            view.NewRows = new NewRowAttribute[]
            {
                new MyNewPrzylaczaZleceniaAttribute("Przyłącze-Zlecenie", DEF),
            };

            return view;
        }
     
         
    }
}
