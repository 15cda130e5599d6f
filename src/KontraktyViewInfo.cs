/*
 * Registers the "Kontrakty" folder view of projects. InitContext places a KontraktyParms in the
 * context. CreateView then reads it and builds an editable project view, narrowed by whichever
 * filters are set.
 */
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;

[assembly: FolderView(typeof(talsaDex.KontraktyViewInfo))]
namespace talsaDex
{
    class KontraktyViewInfo : ViewInfo
    {
        public KontraktyViewInfo()
        {
            ResourceName = "Kontrakty";
            InitContext += new ContextEventHandler(KontraktyViewInfo_InitContext);
            CreateView += new CreateViewEventHandler(KontraktyViewInfo_CreateView);
        }
        void KontraktyViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            // The factory is passed to TryAdd, so a new parameters object is only meant to be
            // created when the context lacks one.
            args.Context.TryAdd<KontraktyParms>(() => new KontraktyParms(args.Context));
        }


        public static void KontraktyViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            KontraktyParms pars = (KontraktyParms)args.Context[typeof(KontraktyParms)];

            // Without parameters no view is assigned.
            if (pars == null) return;
            args.View = KontraktyViewCreate(pars);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;
            args.View.AllowUpdate = true;
        }

        public static View KontraktyViewCreate(KontraktyParms pars)
        {
            ZadaniaModule zd = ZadaniaModule.GetInstance(pars.Context.Session);
            View view = zd.Projekty.CreateView();

            // An empty period adds no condition. Otherwise a project matches when its DataOd falls
            // within the period.
            if (pars.Okres != FromTo.Empty)
            {
                view.Condition &= new FieldCondition.Contain("DataOd", pars.Okres);
            }

            if (pars.Kontrahent != null)
            {
                view.Condition &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent);
            }

            if (pars.Operator != null)
            {
                // A project matches the operator when that operator is either its Prowadzacy or
                // its Wykonujacy.
                view.Condition &= new RowCondition.Or(
                    new FieldCondition.Equal("Prowadzacy", pars.Operator),
                    new FieldCondition.Equal("Wykonujacy", pars.Operator));
            }

            // The new row entry creates a project whose definition is looked up by the symbol
            // "PROJ".
            view.NewRows = new NewRowAttribute[]
            {
                new MyNewKontraktyViewInfoAttribute("Nowa oferta", "PROJ"),
            };

            return view;
        }
    }
}
