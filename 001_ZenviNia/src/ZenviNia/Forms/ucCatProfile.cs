/*
 * A Windows Forms control with three linked drop-down lists picking a section from
 * StructureModel.mCatalogue: a region, a profile within it, then a serial within that profile. The
 * constructor restores the last used indices from the shared drawing options, and the change
 * handlers rebind the lower lists when a higher one changes, restoring each collection's
 * remembered currIndex. ActiveProperty and catTtiles read the choice back as titles, while
 * setProperty selects an entry by its titles.
 */
using Eto.Drawing;
using ZenviNia.SectionCatalogue;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZenviNia.Forms
{
    public class ucCatProfile : UserControl
    {
        /// <summary>
        /// Static, so shared by all instances; refreshed only when DrawOptionsHolder.Instance
        /// exists, otherwise the earlier value or null stays.
        /// </summary>
        internal static ggStructDrawRhinoOptions activeOptions;
        private ComboBox comboBoxCatRegion;
        private ComboBox comboBoxCatProfile;
        private ComboBox comboBoxCatSerial;
        private IContainer components = null;
        public ucCatProfile()
        {
            // Must come first: it creates the combo boxes and wires the region and profile
            // handlers that the index assignments below can raise.
            InitializeComponent();
            comboBoxCatRegion.DataSource = StructureModel.mCatalogue.list;
            if (DrawOptionsHolder.Instance != null)
                activeOptions = DrawOptionsHolder.Instance.DrawOptions;
            // Missing options or a missing lastUsed fall back to 0, and an index outside the list
            // is clamped to 0; profile and serial are handled the same way.
            int iRegion = (activeOptions == null ? 0 : (activeOptions.lastUsed == null ? 0 : activeOptions.lastUsed.regIndex));
            if (iRegion >= comboBoxCatRegion.Items.Count || iRegion < 0)
                iRegion = 0;

            comboBoxCatRegion.SelectedIndex = iRegion;
            StructRegCollection r = (StructRegCollection)comboBoxCatRegion.SelectedItem;
            // Rebinds the profile list explicitly, overriding whatever index the region handler
            // picked from currIndex.
            comboBoxCatProfile.DataSource = r.profileList;
            int iProfile = (activeOptions == null ? 0 : (activeOptions.lastUsed == null ? 0 : activeOptions.lastUsed.typeIndex));
            if (iProfile >= comboBoxCatProfile.Items.Count || iProfile < 0)
                iProfile = 0;
            comboBoxCatProfile.SelectedIndex = iProfile;
            StructPropCollection p = (StructPropCollection)comboBoxCatProfile.SelectedItem;
            comboBoxCatSerial.DataSource = p.mSectLib;
            int iSerial = (activeOptions == null ? 0 : (activeOptions.lastUsed == null ? 0 : activeOptions.lastUsed.serialIndex));
            if (iSerial >= comboBoxCatSerial.Items.Count || iSerial < 0)
                iSerial = 0;
            comboBoxCatSerial.SelectedIndex = iSerial;
        }
        /// <summary>
        /// Returns the selected serial's properties along with the three titles; when the region
        /// title is null or empty, the catalogue is asked for the region holding the selected
        /// serial's title instead.
        /// </summary>
        public StructBaseProperties ActiveProperty(out string region, out string type, out string serial)
        {
            string s = ((StructRegCollection)comboBoxCatRegion.SelectedItem).mStrTitle;
            region = s;
            if (string.IsNullOrEmpty(region))
            {
                StructRegCollection r = StructureModel.mCatalogue.GetRegion(((StructBaseProperties)comboBoxCatSerial.SelectedItem).Title);
                region = r.mStrTitle;
            }
            type = ((StructPropCollection)comboBoxCatProfile.SelectedItem).mStrTitle;
            serial = ((StructBaseProperties)comboBoxCatSerial.SelectedItem).Title;
            return (StructBaseProperties)comboBoxCatSerial.SelectedItem;
        }
        /// <summary>
        /// Searches region, then profile, then serial by case-insensitive title comparison; an
        /// empty region string matches every region, so the first region holding a matching profile
        /// and serial wins. j and k count positions in the Values enumeration and are used directly
        /// as combo indices. With no match it returns null and leaves the selection as it was.
        /// </summary>
        public StructBaseProperties setProperty(string region, string type, string serial)
        {
            string r = region.Replace(" ", @"\s");
            string t = type.Replace(" ", @"\s");
            for(int i = 0; i < comboBoxCatRegion.Items.Count; i++)
            {
                StructRegCollection rc = (StructRegCollection)comboBoxCatRegion.Items[i];
                if (string.Compare(rc.mStrTitle, r, true) == 0 || r == "")
                {
                    int j = 0;
                    foreach (StructPropCollection spc in rc.profileList.Values)
                    {
                        if (string.Compare(spc.mStrTitle, t, true) == 0)
                        {
                            int k = 0;
                            foreach (StructBaseProperties sbp in spc.mSectLib.Values)
                            {
                                if (string.Compare(sbp.Title, serial, true) == 0)
                                {
                                    this.comboBoxCatRegion.SelectedIndex = i;
                                    comboBoxCatProfile.DataSource = rc.profileList;
                                    comboBoxCatProfile.SelectedIndex = j;
                                    comboBoxCatSerial.DataSource = spc.mSectLib;
                                    comboBoxCatSerial.SelectedIndex = k;
                                    return sbp;
                                }
                                k++;
                            }
                        }
                        j++;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Like ActiveProperty, but without the empty-region fallback and without a return value.
        /// </summary>
        public void catTtiles(out string region, out string type, out string serial)
        {
            region = ((StructRegCollection)comboBoxCatRegion.SelectedItem).mStrTitle;
            type = ((StructPropCollection)comboBoxCatProfile.SelectedItem).mStrTitle;
            serial = ((StructBaseProperties)comboBoxCatSerial.SelectedItem).Title;
        }

        private void ucCatProfile_Load(object sender, EventArgs e)
        {
        }
        private void comboBoxCatRegion_SelectedIndexChanged(object sender, EventArgs e)
        {
            StructRegCollection r = (StructRegCollection)comboBoxCatRegion.SelectedItem;
            if (r == null)
                return;
            comboBoxCatProfile.DataSource = r.profileList;
            comboBoxCatProfile.SelectedIndex = r.currIndex;
        }
        /// <summary>
        /// Stores the chosen profile index on the region so reselecting that region restores it,
        /// then rebinds the serials and restores the profile's remembered serial index.
        /// </summary>
        private void comboBoxCatProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            StructRegCollection r = (StructRegCollection)comboBoxCatRegion.SelectedItem;
            r.currIndex = comboBoxCatProfile.SelectedIndex;
            StructPropCollection p = (StructPropCollection)comboBoxCatProfile.SelectedItem;
            comboBoxCatSerial.DataSource = p.mSectLib;
            comboBoxCatSerial.SelectedIndex = p.currIndex;
        }

        private void ucCatProfile_MouseDown(object sender, MouseEventArgs e)
        {

        }

        private void ucCatProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            StructPropCollection p = (StructPropCollection)comboBoxCatProfile.SelectedItem;
            p.currIndex = comboBoxCatSerial.SelectedIndex;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the three drop-down-only lists, stacks them in a 150 by 120 control and
        /// subscribes the region and profile handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxCatRegion = new System.Windows.Forms.ComboBox();
            this.comboBoxCatProfile = new System.Windows.Forms.ComboBox();
            this.comboBoxCatSerial = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBoxCatRegion
            // 
            this.comboBoxCatRegion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCatRegion.FormattingEnabled = true;
            this.comboBoxCatRegion.IntegralHeight = false;
            this.comboBoxCatRegion.Location = new System.Drawing.Point(14, 24);
            this.comboBoxCatRegion.MaxDropDownItems = 7;
            this.comboBoxCatRegion.Name = "comboBoxCatRegion";
            this.comboBoxCatRegion.Size = new System.Drawing.Size(121, 21);
            this.comboBoxCatRegion.TabIndex = 0;
            this.comboBoxCatRegion.SelectedIndexChanged += new System.EventHandler(this.comboBoxCatRegion_SelectedIndexChanged);
            // 
            // comboBoxCatProfile
            // 
            this.comboBoxCatProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCatProfile.FormattingEnabled = true;
            this.comboBoxCatProfile.IntegralHeight = false;
            this.comboBoxCatProfile.Location = new System.Drawing.Point(14, 51);
            this.comboBoxCatProfile.MaxDropDownItems = 9;
            this.comboBoxCatProfile.Name = "comboBoxCatProfile";
            this.comboBoxCatProfile.Size = new System.Drawing.Size(121, 21);
            this.comboBoxCatProfile.TabIndex = 1;
            this.comboBoxCatProfile.SelectedIndexChanged += new System.EventHandler(this.comboBoxCatProfile_SelectedIndexChanged);
            // 
            // comboBoxCatSerial
            // 
            this.comboBoxCatSerial.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCatSerial.FormattingEnabled = true;
            this.comboBoxCatSerial.IntegralHeight = false;
            this.comboBoxCatSerial.Location = new System.Drawing.Point(14, 79);
            this.comboBoxCatSerial.MaxDropDownItems = 7;
            this.comboBoxCatSerial.Name = "comboBoxCatSerial";
            this.comboBoxCatSerial.Size = new System.Drawing.Size(121, 21);
            this.comboBoxCatSerial.TabIndex = 2;
            // 
            // controlCatProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.comboBoxCatSerial);
            this.Controls.Add(this.comboBoxCatProfile);
            this.Controls.Add(this.comboBoxCatRegion);
            this.Name = "controlCatProfile";
            this.Size = new System.Drawing.Size(150, 120);
            this.Load += new System.EventHandler(this.ucCatProfile_Load);
            this.ResumeLayout(false);

        }
    }
}
