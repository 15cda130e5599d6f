using System;
using Soneta.Business;
using Soneta.Types;
using Soneta.Zadania;

[assembly: FolderView(typeof(talsaDex.KartyPracyCRMViewInfo))]
namespace talsaDex
{
    /// <summary>
    /// Work-card list (KP tasks) filtered by the KpParams period; PremieCRMViewInfo reuses its
    /// view builder with the PREMIA definition.
    /// </summary>
    class KartyPracyCRMViewInfo : ViewInfo
    {
        public static string DEF_ZAD = "KP";

        public KartyPracyCRMViewInfo()
        {
            ResourceName = "KartyPracy";
            this.InitContext += new ContextEventHandler(KartyPracyViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(KartyPracyViewInfo_CreateView);
        }
        void KartyPracyViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            // Parameters are created once per context with the KP definition symbol.
            args.Context.TryAdd<KpParams>(() => new KpParams(args.Context, DEF_ZAD));
        }
        void KartyPracyViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            KpParams pars = (KpParams)args.Context[typeof(KpParams)];
            if (pars == null) return;
            args.View = ViewCreate(pars, DEF_ZAD);
            args.View.AllowNew = true;
            args.View.AllowEdit = true;
            args.View.AllowUpdate = true;
        }

        public static View ViewCreate(KpParams pars, string DEF)
        {
            ZadaniaModule zm = ZadaniaModule.GetInstance(pars.Context);
            DefZadania def = zm.DefZadan.WgSymbolu[DEF];
            View view = zm.Zadania.WgDefinicja[def].CreateView();

            // An empty period disables the date filter; the default is the current month.
            if (pars.Okres != FromTo.Empty)
                view.Condition &= new FieldCondition.Contain("DataOd", pars.Okres);

            string nazwaMenu = "Karta pracy";
            if (DEF == PremieCRMViewInfo.DEF_ZAD)
                nazwaMenu = "Premia";
            view.NewRows = new NewRowAttribute[] {
                new MyNewKartaParcyCRMAttribute(nazwaMenu, DEF) };
            return view;
        }
    }

    /// <summary>
    /// Filter state for the work-card and bonus views; the setter raises OnChanged so the view is
    /// rebuilt.
    /// </summary>
    public class KpParams : ContextBase
    {
        public String DEF;
        FromTo _okres = FromTo.Month(Date.Today);

        public KpParams(Context context, String _def)
            : base(context)
        {
            DEF = _def;
        }

        [Caption("Okres")]
        public FromTo Okres
        {
            get { return _okres; }
            set
            {
                _okres = value;
                OnChanged(EventArgs.Empty);
            }
        }
    }
}
