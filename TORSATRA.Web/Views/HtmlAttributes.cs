using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.Web.Views
{
    /// <summary>
    /// Description: Wrapper class, used to build html element from code when is necessary to add custom Attributes, class, disabled, etc.
    /// </summary>
    public class HtmlAttributes
    {
        private static int nameSufix = 1;
        private string _ControlName;
        private static int id = 1;
        private static int _calendarButtonAccessKey = -1;

        #region Constructors
        public HtmlAttributes(string CssClass) : this()
        {
            CSSClass = CssClass;
        }

        public HtmlAttributes()
        {
            this.IsVisible = true;
            this.IsEnabled = true;
            this.IsReadOnly = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Html element class.
        /// </summary>
        public string CSSClass { get; set; }

        /// <summary>
        /// Html element Style.
        /// </summary>
        public string Style { get; set; }

        /// <summary>
        /// Html element enabled, disabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Show or hidden the element.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Maximum text length, used for the size and maxlength attributes.
        /// </summary>
        public int? MaximumLength { get; set; }

        /// <summary>
        /// Set the html element to readonly
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Turns the html element autocomplete on or off.
        /// </summary>
        public bool? AutoComplete { get; set; }

        /// <summary>
        /// Text access key.
        /// </summary>
        public string AccessKey { get; set; }

        /// <summary>
        /// Html element title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Html element id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the element this one is for.
        /// </summary>
        public string For { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Create the dictionary whit attributes asigned to an element.
        /// </summary>
        internal IDictionary<string, object> BuildAttributes()
        {
            Dictionary<string, object> htmlAttribs = new Dictionary<string, object>();
            if (!IsEnabled)
                htmlAttribs.Add("disabled", "disabled");
            if (IsReadOnly)
                htmlAttribs.Add("readonly", "readonly");
            if (!String.IsNullOrWhiteSpace(CSSClass))
                htmlAttribs.Add("class", CSSClass);
            if (!String.IsNullOrWhiteSpace(Style))
                htmlAttribs.Add("style", Style);
            if (!String.IsNullOrWhiteSpace(AccessKey))
                htmlAttribs.Add("accesskey", AccessKey);
            if (!String.IsNullOrEmpty(Title))
                htmlAttribs.Add("title", Title);
            if (!String.IsNullOrEmpty(Id))
                htmlAttribs.Add("id", Id);
            if (!String.IsNullOrEmpty(For))
                htmlAttribs.Add("for", For);

            return htmlAttribs;
        }

        /// <summary>
        /// Create the dictionary whit attributes asigned to an element whit id: its own Id when set,
        /// else the next number.
        /// </summary>
        internal IDictionary<string, object> BuildAttributesId()
        {
            IDictionary<string, object> htmlAttribs = BuildAttributes();
            if (!htmlAttribs.ContainsKey("id"))
                htmlAttribs.Add("id", id++);
            return htmlAttribs;
        }

        /// <summary>
        /// Create the dictionary whit attributes designed to create text box controls.
        /// </summary>
        internal IDictionary<string, object> BuildAttributesForTextBox()
        {
            Dictionary<string, object> htmlAttribs = new Dictionary<string, object>();
            if (!String.IsNullOrEmpty(Id))
                htmlAttribs.Add("id", Id);
            if (!IsEnabled)
                htmlAttribs.Add("disabled", "disabled");
            if (IsReadOnly)
                htmlAttribs.Add("readonly", "readonly");
            string cssClass = CSSClass;
            if (String.IsNullOrWhiteSpace(cssClass))
                cssClass = "textUppercase";
            else if (!cssClass.Contains("textNoTransform"))
                cssClass += " textUppercase";
            htmlAttribs.Add("class", cssClass);
            if (!String.IsNullOrWhiteSpace(Style))
                htmlAttribs.Add("style", Style);
            if (MaximumLength.HasValue)
            {
                htmlAttribs.Add("size", MaximumLength);
                htmlAttribs.Add("maxlength", MaximumLength);
            }
            if (!String.IsNullOrWhiteSpace(AccessKey))
                htmlAttribs.Add("accesskey", AccessKey);
            if (!String.IsNullOrEmpty(Title))
                htmlAttribs.Add("title", Title);
            if(AutoComplete.HasValue)
                if (AutoComplete.Value)
                    htmlAttribs.Add("autocomplete", "on");
                else
                    htmlAttribs.Add("autocomplete", "off");

            return htmlAttribs;
        }

        /// <summary>
        /// Create the dictionary whit attributes designed to create multiple values controls.
        /// </summary>
        internal IDictionary<string, object> BuildAttributesFroMultipleValuesControl()
        {
            Dictionary<string, object> htmlAttribs = new Dictionary<string, object>();
            if (!IsEnabled)
                htmlAttribs.Add("disabled", "disabled");
            if (String.IsNullOrWhiteSpace(CSSClass))
                CSSClass = "textUppercase cssAutoComplete";
            else if (!CSSClass.Contains("textNoTransform"))
                CSSClass += " textUppercase cssAutoComplete";
            else
                CSSClass += " cssAutoComplete";
            htmlAttribs.Add("class", CSSClass);
            if (!String.IsNullOrWhiteSpace(Style))
                htmlAttribs.Add("style", Style);
            if (MaximumLength.HasValue)
            {
                htmlAttribs.Add("size", MaximumLength);
                htmlAttribs.Add("maxlength", MaximumLength);
            }
            if (!String.IsNullOrWhiteSpace(AccessKey))
                htmlAttribs.Add("accesskey", AccessKey);

            return htmlAttribs;
        }

        /// <summary>
        /// Create the dictionary whit attributes designed to create date time controls.
        /// </summary>
        internal IDictionary<string, object> BuildAttributesForDateTime()
        {
            Dictionary<string, object> htmlAttribs = new Dictionary<string, object>();
            if (!String.IsNullOrWhiteSpace(Style))
                htmlAttribs.Add("style", Style);
            if (!IsEnabled)
                htmlAttribs.Add("disabled", "disabled");
            else
                htmlAttribs.Add("class", ControlName);
            if (!String.IsNullOrWhiteSpace(AccessKey))
                htmlAttribs.Add("accesskey", AccessKey);
            if (!String.IsNullOrEmpty(Title))
                htmlAttribs.Add("title", Title);

            return htmlAttribs;
        }

        /// <summary>
        /// Calendar button html for the jquery-ui datepicker.
        /// </summary>
        internal string CalendarButton
        {
            get
            {
                return "<button accesskey=\"" + CalendarButtonAccessKey + "\" class=\"ui-datepicker-trigger\" id=\"button"
                        + ControlName + "\" type=\"button\">...</button>";
            }
        }

        private string ControlName
        {
            get
            {
                if (_ControlName == null)
                    _ControlName = "datep" + nameSufix++;
                return _ControlName;
            }
        }

        internal string ProgressBar
        {
            get
            {
                return "<script language=\"text/javascript\" type=\"text/javascript\">\r\n                            $(\".progress\").each(function(){var c=$(this).data(\"value\"),b,a;if(c<50){b='LightGreen';a='Black'}else if(c<85){b='Yellow';a='Black'}else{b='Red';a='Black'}$(this).progressbar({value:c}).children(\"span\").css(\"color\",a).appendTo(this);$('#'+$(this).attr('id')+' > div').css('background',b)});\r\n                         </script>";
            }

        }

        #endregion

        static internal string GetAttributes(IDictionary<string, Object> htmlAttributes)
        {
            String attr = "";
            if (htmlAttributes != null)
                foreach (var value in htmlAttributes)
                    attr += value.Key + "=\"" + value.Value.ToString() + "\" ";

            return attr;
        }

        static internal int CalendarButtonAccessKey
        {
            get
            {
                if (_calendarButtonAccessKey > 8)
                    _calendarButtonAccessKey = -1;
                _calendarButtonAccessKey++;
                return _calendarButtonAccessKey;
            }
        }
    }
}
