namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The domain's scrolling marquee text (HTML).
    /// </summary>
    public class MaintainMarqueeModel : BaseViewModel
    {
        public string MarqueeText { get; set; }
    }
}
