/*
 * A folder view registered as Premie that lists bonus tasks of definition PREMIA. InitContext puts
 * a KpParams for that definition into the context. CreateView reads it back, skips building when
 * it is absent, has KartyPracyCRMViewInfo.ViewCreate build the view, and then allows adding and
 * editing rows.
 */
using System.Collections.Generic;
using Soneta.Business;
using Soneta.CRM;

[assembly: FolderView(typeof(talsaDex.PremieCRMViewInfo))]
namespace talsaDex
{
    class PremieCRMViewInfo : ViewInfo
    {
        public static string DEF_ZAD = "PREMIA";

        public PremieCRMViewInfo()
        {
            ResourceName = "Premie";
            this.InitContext += new ContextEventHandler(PremieViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(PremieViewInfo_CreateView);
        }
        void PremieViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd<KpParams>(() => new KpParams(args.Context, DEF_ZAD));
        }
        void PremieViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            KpParams pars = (KpParams)args.Context[typeof(KpParams)];            
            if (pars == null) return;
            args.View = KartyPracyCRMViewInfo.ViewCreate(pars, DEF_ZAD);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;
            args.View.AllowUpdate = true;
        }
    }

}
