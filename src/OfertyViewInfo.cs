/*
 * Adds a folder view that lists tasks of the definition with symbol "OFT". When the context is
 * initialised, an OfertyParams for that symbol is added to it. When the view is created, those
 * parameters are read back and turned into a filtered, editable view whose new-row action creates
 * an offer of the same definition.
 */
using Soneta.Types;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.Zadania;
using System;
using Soneta.CRM;

[assembly: FolderView(typeof(talsaDex.OfertyViewInfo))]
namespace talsaDex
{
  internal class OfertyViewInfo : Soneta.Business.ViewInfo
  {
    public static string DEF_ZAD = "OFT";
    public OfertyViewInfo()
		{
			this.ResourceName = "OfertyAlvetix";

			this.InitContext += new ContextEventHandler(this.OfertyViewInfo_InitContext);
			this.CreateView += new CreateViewEventHandler(OfertyViewInfo_CreateView);
		}
		private void OfertyViewInfo_InitContext(object sender, ContextEventArgs args)
		{
			args.Context.TryAdd(() => new OfertyParams(args.Context,DEF_ZAD));
		}

		public static void OfertyViewInfo_CreateView(Object sender, CreateViewEventArgs args)
		{
      var cpp = (OfertyParams)args.Context[typeof(OfertyParams)];
      // Without parameters in the context, no view is produced.
      if (cpp == null) 
				return;
      
      args.View = OfertyViewCreate(cpp, DEF_ZAD);

      args.View.AllowNew = true;
      args.View.AllowEdit = true;
      args.View.AllowUpdate = true;

    }
    
    /// <summary>
    /// Each filter is joined with AND only when it is set. An empty Okres, or a null Stan,
    /// Kontrahent or Operator, leaves that field unrestricted. For example, with Operator set, a
    /// task matches when that operator is either its Prowadzacy or its Wykonujacy.
    /// </summary>
    public static View OfertyViewCreate(OfertyParams pars, string DEF)
    {
      var ModuleZadania = ZadaniaModule.GetInstance(pars.Context);
      DefZadania defZad = ModuleZadania.DefZadan.WgSymbolu[DEF];


      View tt = ModuleZadania.Zadania.WgDefinicja[defZad].CreateView();

			if (pars.Okres != FromTo.Empty)
			{
				tt.Condition &= new FieldCondition.Contain("DataOd", pars.Okres);
			}

			if (pars.Stan!=null)
			{
				tt.Condition &= new FieldCondition.Equal("StanZadania", pars.Stan); 
			}

			if (pars.Kontrahent != null)
			{
				tt.Condition &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent); 
			}

			if (pars.Operator != null)
			{
				tt.Condition &= new RowCondition.Or(new FieldCondition.Equal("Prowadzacy", pars.Operator), new FieldCondition.Equal("Wykonujacy", pars.Operator));
			}


			tt.NewRows = new NewRowAttribute[]{
				new MyNewDziennikWychodzacyViewInfoAttribute("Nowa oferta", DEF)
				};
      return tt;


    }


  }
}
