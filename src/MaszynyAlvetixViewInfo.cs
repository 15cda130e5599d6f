/*
 * Registers a folder view of trade documents whose definition symbol is MASZYNY, filtered by the
 * parameters held in a RozParams context object. InitContext puts a RozParams into the context if
 * none is there yet. CreateView reads it back and builds the list through ViewCreate, which
 * narrows it by date range, project and budget phase and sets the row type offered for new
 * records.
 */
using Soneta.Business;
using System.Collections.Generic;
using Soneta.Business.Db;
using Soneta.Handel;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Business.UI;

[assembly: FolderView(typeof(talsaDex.MaszynyAlvetixViewInfo))]
namespace talsaDex
{
    internal class MaszynyAlvetixViewInfo : ViewInfo
    {
        public MaszynyAlvetixViewInfo()
        {
            this.ResourceName = @"MaszynyAlvetix";
            this.InitContext += new ContextEventHandler(this.MaszynyAlvetixViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(this.MaszynyAlvetixViewInfo_CreateView);
        }
        private void MaszynyAlvetixViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd<RozParams>(() => new RozParams(args.Context));
        }
        private void MaszynyAlvetixViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            RozParams pars = (RozParams)args.Context[typeof(RozParams)];
            // When there are no parameters, args.View is left unset.
            if (pars == null) return;

            args.View = ViewCreate(pars);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;
            args.View.AllowUpdate = true;
        }
        /// <summary>
        /// This field is public and not readonly, so assigning it changes the definition that later
        /// views are built from.
        /// </summary>
        public static string DEF_ROZ = "MASZYNY";

        public static Soneta.Business.View ViewCreate(RozParams pars)
        {
            HandelModule hd = HandelModule.GetInstance(pars.Context);
            DefDokHandlowego defRoz = hd.DefDokHandlowych.WgSymbolu[DEF_ROZ];
            View rozlicz = hd.DokHandlowe.WgDefinicja[defRoz].CreateView();

            // Each filter is added only when its parameter is set. An Empty range or a null
            // reference leaves the list unfiltered on that field.
            if (pars.Okres != FromTo.Empty)
            {
                rozlicz.Condition = rozlicz.Condition & new FieldCondition.Contain("Data", pars.Okres);
            }
            if (pars.Projekt != null)
            {
                // Project and phase are matched through document features by ID, not through the
                // document's own fields.
                rozlicz.Condition = rozlicz.Condition & new FieldCondition.Equal("Features.DokProjekt.ID", pars.Projekt.ID);
            }
            if (pars.FazaProjektu != null)
            {
                rozlicz.Condition = rozlicz.Condition & new FieldCondition.Equal("Features.DokPozycjaBudżetu.ID", pars.FazaProjektu.ID);
            }

            rozlicz.NewRows = new NewRowAttribute[] { new MyNewRozliczeniaAlvetixAttribute("Rozliczenie", DEF_ROZ) };
            return rozlicz;
        }
    }
}
