using System.Collections.Generic;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The facility's site-configurable icons in their order, and the icon edited.
    /// </summary>
    public class IconLibraryViewModel : BaseViewModel
    {
        public IconLibraryViewModel()
        {
            SiteConfigurableIconList = new List<IconOrderViewModel>();
        }

        public List<IconInfo> SiteConfigurableIcons { get; set; }
        /// <summary>The order posted for each icon, in the order of SiteConfigurableIcons.</summary>
        public List<IconOrderViewModel> SiteConfigurableIconList { get; set; }
        public IconInfo PatientIcon { get; set; }
        public IconInfo RoomBedIcon { get; set; }
        public int SwitchIconId1 { get; set; }
        public int SwitchIconId2 { get; set; }
        public int IconId { get; set; }
        public int OrderIndex { get; set; }
        public bool Active { get; set; }
        /// <summary>A patient icon; a room or bed icon when false.</summary>
        public bool PatientOrRoomBed { get; set; }
        public bool IsIconAssociated { get; set; }
        public string IconShortDescription { get; set; }
        public string ImageBytes { get; set; }
        public string ImageBytesInactive { get; set; }
        public string ImageName { get; set; }
        public string IconName { get; set; }
        public string IconDescription { get; set; }
        public string Comment { get; set; }
        public string MouseOverText { get; set; }
        public string IconNameTitle { get; set; }
        public string ButtonSave { get; set; }
    }

    public class IconOrderViewModel
    {
        public int OrderIndexView { get; set; }
    }
}
