/*
 * Provides a floating Grasshopper parameter that outputs one IFC section profile picked from the
 * structural section catalogue. A pick is a catalogue, a collection within it and a section title.
 * ResolveProfileDef turns these into a profile, falling back to first entries where a title is
 * missing or not found, and the context menu or a saved document changes them before calling it
 * again. The three static titles are shared by all instances, so the last pick or load becomes the
 * starting point of any newly placed parameter.
 */
using ZenviNia.Ifc;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ZenviNia
{
    public class GH_SDRCatalogueProfile : GH_Param<ZenviNia.GH.IFC.GH_IFCProfileDef>, IGH_StateAwareObject
    {
        internal static string CatalogueTitle = "";
        internal static string ProfileCollectionTitle = "";
        internal static string DefaultSectionTitle = "";
        internal ZenviNia.GH.IFC.GH_IFCProfileDef profileDef;
        internal string sectionTitle = "";
        /// <summary>
        /// mCat and mSubset are set together only by a menu click or by Read. The fallback in
        /// ResolveProfileDef sets mCat but leaves mSubset null, and currentSP returns null while
        /// mSubset is null.
        /// </summary>
        private ZenviNia.SectionCatalogue.StructRegCollection mCat = null;
        private ZenviNia.SectionCatalogue.StructPropCollection mSubset = null;
        public GH_SDRCatalogueProfile()
            : base(new GH_InstanceDescription("S-section", "S", "Section profile selected from the catalogue", ComponentIdentifiers.DefaultLabel, ComponentIdentifiers.AlternateLabel))
        {
            ResolveProfileDef();
            base.ExpirePreview(true);
        }
        /// <summary>
        /// Uses the current subset's section when currentSP finds it. Otherwise it falls back step
        /// by step: the catalogue by title or the first one, the collection by title or the first
        /// one, the section by title in that collection, then by title across the whole catalogue,
        /// then the collection's first section, whose title is adopted. The fallback writes the
        /// chosen catalogue and collection titles back to the static fields. It returns null when
        /// no profile can be built.
        /// </summary>
        internal ZenviNia.GH.IFC.GH_IFCProfileDef ResolveProfileDef()
        {
            ZenviNia.Structure.Props.StructBaseProperties sp = currentSP;
            if (sp == null)
            {
                if (mCat == null)
                    mCat = string.IsNullOrEmpty(CatalogueTitle) ? null : ZenviNia.Structure.StructureModel.mCatalogue.searchTitle(CatalogueTitle);
                if (mCat == null)
                    mCat = ZenviNia.Structure.StructureModel.mCatalogue.collectionList.Values.First();
                CatalogueTitle = mCat.mStrTitle;
                ZenviNia.SectionCatalogue.StructPropCollection subset = string.IsNullOrEmpty(ProfileCollectionTitle) ? null : mCat.FindProfile(ProfileCollectionTitle);
                if (subset == null)
                    subset = mCat.profileList.Values.First();
                ProfileCollectionTitle = subset.mStrTitle;
                if (string.IsNullOrEmpty(sectionTitle))
                    sectionTitle = DefaultSectionTitle;
                sp = subset.GetSection(sectionTitle);
                if (sp == null && !string.IsNullOrEmpty(sectionTitle))
                    sp = ZenviNia.Structure.StructureModel.mCatalogue.searchSection(sectionTitle);
                if (sp == null)
                {
                    sp = subset.mSectLib.Values.First();
                    sectionTitle = sp.Title;
                }
            }
            if (sp == null)
                return null;
            // Builds the profile scaled by the CAD scale factor, then expires the solution so
            // downstream components pick up the new profile.
            IfcProfileDef sec = sp.BuildIfcProfile(null, sp.Title, ZenviNia.SolviFen.SolviFen.mScaleToCAD, new List<int>());
            if (sec == null)
                return null;
            profileDef = new ZenviNia.GH.IFC.GH_IFCProfileDef(sec);
            ExpireSolution(true);
            return profileDef;
        }
        /// <summary>
        /// Replaces the collected data with the single cached profile, rather than adding to it, or
        /// leaves it empty when none was resolved.
        /// </summary>
        protected override void CollectVolatileData_Custom()
        {
            m_data.Clear();
            if (profileDef == null)
                return;
            m_data.Append(profileDef);
        }
        public override void CreateAttributes()
        {
            m_attributes = new GH_SDRCatProfSwitchAttributes(this);
        }
        public void LoadState(string state)
        {
            this.ExpireSolution(false);
        }
        /// <summary>
        /// Adds a label with the current section title, then the current collection's menu, the
        /// catalogue's menu and a Default submenu filled from the whole catalogue. Every entry
        /// shares the OnCatalogueMenuClick handler.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            ToolStripSeparator toolStripSeparator1 = GH_DocumentObject.Menu_AppendSeparator(menu);

            EventHandler ContextMenu_Handler1 = new EventHandler(OnCatalogueMenuClick);

            List<ToolStripItem> items = new List<ToolStripItem>();

            //Add the name of the current section
            if (!String.IsNullOrEmpty(sectionTitle))
                items.Add(new ToolStripLabel(sectionTitle));

            if (mCat != null)
            {
                if(mSubset != null)
                    items.Add(mSubset.BuildMenuItem(ContextMenu_Handler1));
                items.Add(mCat.BuildMenu(ContextMenu_Handler1));
            }

            ToolStripMenuItem defaultItem = new ToolStripMenuItem("Default");
            items.Add(defaultItem);
            ZenviNia.Structure.StructureModel.mCatalogue.addMenu(defaultItem, ContextMenu_Handler1);


            menu.Items.AddRange(items.ToArray());
            base.AppendAdditionalMenuItems(menu);
        }

        /// <summary>
        /// Reads the pick from the menu nesting: the clicked item's text is the section, its owner
        /// menu's item is the collection, and that item's owner menu's item is the catalogue. For
        /// example, a click on S under collection C under catalogue K sets the three titles to S, C
        /// and K. When the grandparent menu has no owner item, the previous catalogue title is
        /// kept.
        /// </summary>
        internal void OnCatalogueMenuClick(object o, EventArgs e)
        {
            var treeNode = o as ToolStripDropDownItem;
            string mstrSize = treeNode.Text;
            sectionTitle = mstrSize;
            DefaultSectionTitle = mstrSize;
            if (treeNode.Owner is ToolStripDropDownMenu menu)
            {
                ProfileCollectionTitle = menu.OwnerItem.Text;
                if (menu.OwnerItem.Owner is ToolStripDropDownMenu parentMenu)
                {
                    if (parentMenu.OwnerItem != null)
                        CatalogueTitle = parentMenu.OwnerItem.Text;
                    mCat = ZenviNia.Structure.StructureModel.mCatalogue.searchTitle(CatalogueTitle);
                    mSubset = mCat.FindProfile(ProfileCollectionTitle);
                }
            }

            ResolveProfileDef();
        }

        /// <summary>
        /// A document saved without SubsetTitle restores an empty collection title, which makes
        /// ResolveProfileDef fall back to the first collection. Loading fails with an error message
        /// when the profile cannot be built or cannot be converted back into section properties.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            CatalogueTitle = reader.GetString("CatalogueTitle");
            mCat = ZenviNia.Structure.StructureModel.mCatalogue.searchTitle(CatalogueTitle);
            if (reader.ItemExists("SubsetTitle"))
                ProfileCollectionTitle = reader.GetString("SubsetTitle");
            else
                ProfileCollectionTitle = "";

            mSubset = mCat != null ? mCat.FindProfile(ProfileCollectionTitle) : null;

            DefaultSectionTitle = sectionTitle = reader.GetString("CurrentSection");

            ZenviNia.GH.IFC.GH_IFCProfileDef sec = ResolveProfileDef();
            ZenviNia.Structure.Props.StructBaseProperties ip = sec == null ? null : ZenviNia.Structure.Props.StructBaseProperties.FromIfcProfile(sec.Value as IfcProfileDef);
            if (ip == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error creating Profile");
                return false;
            }
            profileDef = sec;
            ExpirePreview(true);
            return base.Read(reader);
        }

        public string SaveState()
        {
            return "SDRCatalogueProfile";
        }
        /// <summary>
        /// Writes the catalogue title from mCat, so mCat must be set by the time the document is
        /// saved. The collection title is written only when a subset is known.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("CatalogueTitle", mCat.mStrTitle);
            if (mSubset != null)
                writer.SetString("SubsetTitle", mSubset.mStrTitle);
            writer.SetString("CurrentSection", sectionTitle);
            return base.Write(writer);
        }
        private ZenviNia.Structure.Props.StructBaseProperties currentSP
        {
            get {
                if (mSubset != null)
                    return mSubset.GetSection(sectionTitle); 
                return null;
            }
        }
        public override GH_ParamData DataType { get => GH_ParamData.remote; }
        public override GH_ParamKind Kind { get => GH_ParamKind.floating; }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid { get => new Guid("950D18B2-C013-4DBD-9847-D98B756CE11E"); }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon07;
        public override bool IconCapableUI => false;

    }

}
