/*
 * Extension methods on HtmlHelper that build HTML fragments as MvcHtmlString for Razor views:
 * class attributes, img tags, warning spans and a text box with an optional button. The row and
 * cell class helpers pick CSS classes from a row index, request text, bed status codes, reason
 * text and gender. The image helpers all go through GetImageWithStyleFor or GetImageFor. These
 * either embed base64 text in a data URI or pass it to ImageConverter and point the img tag at a
 * file name under GetImageRelativePath. MultipleValues depends on HtmlAttributes for its
 * attributes and on ChangeXssValue, which rewrites the model property before the text box is
 * rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using MinoTia.HL7.ITS;
using System.Text.RegularExpressions;
using MinoTia.EVS.CTSMAPI;
using TORSATRA.Facade.Data;
using TORSATRA.Web.Controllers.Shared;
using System.Collections;
using Microsoft.Web.Mvc;
using System.Linq.Expressions;
using System.Reflection;
using TORSATRA.Utils;
using System.IO;

namespace  TORSATRA.Web.Views
{
    public static class CustomHelpers
    {
        /// <summary>
        /// Even indexes (0, 2, 4…) get colorLine and odd ones get no class, so the stripes start
        /// with the first row.
        /// </summary>
        public static MvcHtmlString SetRowClass(this HtmlHelper helper, int rowIndex)
        {
            return MvcHtmlString.Create((rowIndex % 2 == 0 ? "class=\"colorLine\"" : null));
        }

        public static MvcHtmlString SetRowClassCustom(this HtmlHelper helper, int rowIndex)
        {
            // Only the row at index 0 is marked "first"; every other index gets no class.
            if (rowIndex == 0)
            {
                return MvcHtmlString.Create("class=\"first\"");
            }
            return MvcHtmlString.Create(null);
        }
        public static MvcHtmlString SetRowClassEMS(this HtmlHelper helper, int rowIndex, string manualRequest)
        {
            // Both checks lower-case the text, so they ignore case, and a null manualRequest
            // throws. "stat" is only tested once "manual" is present: "Manual STAT" gives red,
            // "Manual" gives yellow, and "Stat" alone gives just alignCenter.
            if (manualRequest.ToLower().Contains("manual"))
            {
                if (manualRequest.ToLower().Contains("stat"))
                    return MvcHtmlString.Create("class=\"colorRed alignCenter\"");
                else
                    return MvcHtmlString.Create("class=\"colorYellow alignCenter\"");
            }
            return MvcHtmlString.Create("class=\"alignCenter\"");
        }

        public static MvcHtmlString SetWaitingListRowClass(this HtmlHelper helper, string currentFilter, string roomBedAssigned, int rowIndex)
        {
            String tdClass = String.Empty;

            // Orange only when a room or bed is assigned and the filter equals the
            // WaitingList_Current resource text; otherwise an empty string. currentFilter must not
            // be null when roomBedAssigned has text, since Equals is called on it.
            if (!String.IsNullOrEmpty(roomBedAssigned) && currentFilter.Equals(App_GlobalResource.Strings.WaitingList_Current))
            {
                tdClass = "class=\"colorLineOrange\"";
            }
            return MvcHtmlString.Create(tdClass);
        }

        public static MvcHtmlString AllImagesFor(this HtmlHelper helper, IList<IconInfo> imageList, string valign)
        {
            System.Text.StringBuilder imgs = new System.Text.StringBuilder();
            // A null or empty list yields an empty string. Icons are concatenated in list order,
            // and all of them share the same vertical-align.
            if (imageList != null && imageList.Count > 0)
            {
                foreach (IconInfo image in imageList)
                {
                    imgs.Append(CustomHelpers.GetImageWithStyleFor(image.ImageBytes, image.MouseOverText, image.ImageName, valign: valign));
                }
            }
            return MvcHtmlString.Create(imgs.ToString());

        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, string imageName, IList<CDWithProperties> imageList)
        {
            // Matches on code. When nothing matches, null is passed on and GetImageFor returns an
            // empty string. imageList itself must not be null.
            CDWithProperties cdproperties = imageList.FirstOrDefault(x => x.code == imageName);
            return MvcHtmlString.Create(GetImageFor(cdproperties, "Icon"));

        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, CDWithProperties cdproperties, string propertyName)
        {
            return MvcHtmlString.Create(GetImageFor(cdproperties, propertyName));
        }

        private static string GetImageFor(CDWithProperties cdproperties, string propertyName)
        {
            StringBuilder resultImage = new StringBuilder();
            if (cdproperties != null && cdproperties.Properties != null)
            {
                // Property names are stored as BIN and compared by their text, case-sensitively.
                // The first match wins, so the list overload always looks for "Icon".
                ConceptProperty conceptProperty = cdproperties.Properties.Find(cp => ((BIN)cp.PropertyName).text == propertyName);

                if (conceptProperty != null)
                {
                    bool isIEBrowser = Utilities.IsIE7Browser();
                    // IE7 DOESN'T RECOGNIZE BASE64 ENCODING for png

                    if (!isIEBrowser)
                    {
                        // The data URI carries the base64 text straight into the page, so this
                        // branch writes no file name.
                        resultImage.Append("<img src=\"data:image/png;base64,");
                        resultImage.Append(((BIN)conceptProperty.PropertyValue).text);
                        resultImage.Append("\" alt=\"\" />");
                    }
                    else
                    {
                        // The name is built from the code system name and the code, so each
                        // concept gets its own file. For example, codeSystemName "Beds" and code
                        // "A1" give "Beds_A1.png".
                        StringBuilder fileName = new StringBuilder();
                        fileName.Append(cdproperties.codeSystemName);
                        fileName.Append("_");
                        fileName.Append(cdproperties.code);
                        fileName.Append(".png");

                        // ImageConverter receives the base64 text and the file name. The tag then
                        // refers to GetImageRelativePath plus that same name, so the two must
                        // agree.
                        TORSATRA.Utils.ImageConverter.GetImageFromByteArray(((BIN)conceptProperty.PropertyValue).text, fileName.ToString());
                        resultImage.Append("<img src=\"");
                        resultImage.Append(TORSATRA.Utils.ImageConverter.GetImageRelativePath());
                        resultImage.Append(fileName.ToString());
                        resultImage.Append("\" alt=\"\" />");
                    }

                }
            }
            return resultImage.ToString();
        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, string imageBytes, string mouseOverText, string imageName)
        {
            return MvcHtmlString.Create(GetImageWithStyleFor(imageBytes, mouseOverText, imageName));
        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, string imageBytes, string mouseOverText, string imageName, int width, int height)
        {
            return MvcHtmlString.Create(GetImageWithStyleFor(imageBytes, mouseOverText, imageName, width, height));
        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, string imageBytes, string mouseOverText, string imageName, int width, int height, string valign)
        {
            return MvcHtmlString.Create(GetImageWithStyleFor(imageBytes, mouseOverText, imageName, width, height, valign));
        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, string imageBytes, string mouseOverText, string imageName, string valign)
        {
            return MvcHtmlString.Create(GetImageWithStyleFor(imageBytes, mouseOverText, imageName, valign: valign));
        }

        public static MvcHtmlString ImageFor(this HtmlHelper helper, string imageBytes, string mouseOverText, string imageName, string valign, bool? isPublished)
        {
            return MvcHtmlString.Create(GetImageWithStyleFor(imageBytes, mouseOverText, imageName, valign: valign, isPublished: isPublished));
        }


        /// <summary>
        /// Returns an empty string when imageBytes is null or empty. Otherwise it returns one
        /// self-closing img tag whose style attribute appears only when a width, height or valign
        /// is given.
        /// </summary>
        public static string GetImageWithStyleFor(string imageBytes, string mouseOverText, string imageName, int? width = null, int? height = null, string valign = null, bool? isPublished = null)
        {
            StringBuilder resultImage = new StringBuilder();
            if(!String.IsNullOrEmpty(imageBytes)){
                StringBuilder fileName = new StringBuilder();
                // Strips the extension: "bed.gif" becomes "bed", and a name with no extension is
                // kept whole. isPublished false adds "_inactive", giving "bed_inactive.png", so an
                // unpublished icon uses a separate file. A null or true value adds no suffix.
                fileName.Append(imageName.Substring(0, imageName.Length - Path.GetExtension(imageName).Length));
                if (isPublished != null)
                    if (!isPublished.Value)
                        fileName.Append("_inactive");
                fileName.Append(".png");
                TORSATRA.Utils.ImageConverter.GetImageFromByteArray(imageBytes, fileName.ToString());
                resultImage.Append("<img src=\"");
                resultImage.Append(TORSATRA.Utils.ImageConverter.GetImageRelativePath());
                resultImage.Append(fileName);
                resultImage.Append("\" alt=\"");
                // mouseOverText goes into both alt and title exactly as given, without encoding.
                resultImage.Append(mouseOverText);
                resultImage.Append("\" title=\"");
                resultImage.Append(mouseOverText);
                resultImage.Append("\"");
                // The style attribute is opened only when at least one style value exists. The
                // identical condition further down closes it, keeping the quotes balanced. For
                // example, width 16 with valign "middle" gives
                // style="width:16px;vertical-align:middle;".
                if (width != null || height != null || !String.IsNullOrEmpty(valign))
                    resultImage.Append(" style=\"");
                if (width != null)
                {
                    resultImage.Append("width:");
                    resultImage.Append(width.ToString());
                    resultImage.Append("px;");
                }
                if (height != null)
                {
                    resultImage.Append("height:");
                    resultImage.Append(height.ToString());
                    resultImage.Append("px;");
                }
                if (!String.IsNullOrEmpty(valign))
                {
                    resultImage.Append("vertical-align:");
                    resultImage.Append(valign);
                    resultImage.Append(";");
                }
                if (width != null || height != null || !String.IsNullOrEmpty(valign))
                    resultImage.Append("\"");

                resultImage.Append(" />");

            }
            return resultImage.ToString();
        }

        

        public static MvcHtmlString CenterClassFor(this HtmlHelper helper, string gender)
        {
            // Only the exact, case-sensitive string "Male" gives blue; anything else, including
            // null, gives pink.
            if (gender == "Male")
                return MvcHtmlString.Create("class=\"colorBlue alignCenter\"");
            else 
                return MvcHtmlString.Create("class=\"colorPink alignCenter\"");
        }

        public static MvcHtmlString RightClassFor(this HtmlHelper helper, string gender)
        {
            if (gender == "Male")
                return MvcHtmlString.Create("class=\"colorBlue alignRight\"");
            else
                return MvcHtmlString.Create("class=\"colorPink alignRight\"");
        }

        /// <summary>
        /// unavailableReasonDisplayName must not be null, because Contains is called on it before
        /// anything else.
        /// </summary>
        public static MvcHtmlString CenterClassFor(this HtmlHelper helper, CD bedAvailabilityStatus, string unavailableReasonDisplayName, string gender)
        {
            string stringResult = String.Empty;
            // Red takes precedence. It applies when the reason contains "TEMPORARILY UNAVAILABLE"
            // or the status code is one of the four listed out-of-service codes. All comparisons
            // are case-sensitive.
            if (unavailableReasonDisplayName.Contains("TEMPORARILY UNAVAILABLE") || 
                (bedAvailabilityStatus != null &&
                    (bedAvailabilityStatus.code == "OOS" ||
                     bedAvailabilityStatus.code == "DND" ||
                     bedAvailabilityStatus.code == "BED_OOS_VISTA" ||
                     bedAvailabilityStatus.code == "BED_OOS_BEDBOARD")))
            {
                stringResult = "class=\"colorRed alignCenter\"";
            }
            else if (unavailableReasonDisplayName.Contains("BED ASSIGNED") || 
                     unavailableReasonDisplayName.Contains("BED HOLD"))
            {
                // Orange applies only when red did not and the reason mentions a bed assignment or
                // hold. Every other case falls through to yellow-orange.
                stringResult = "class=\"colorOrange alignCenter\"";
            }
            else
            {
                stringResult = "class=\"colorYellowOrange alignCenter\"";
            }
            // A non-empty gender replaces the status colour entirely. For example, reason "BED
            // HOLD" with gender "Female" ends as colorPink alignCenter.
            if (!string.IsNullOrEmpty(gender))
            {
                if (gender == "Male")
                    stringResult = "class=\"colorBlue alignCenter\"";
                else
                    stringResult = "class=\"colorPink alignCenter\"";
            }

            return MvcHtmlString.Create(stringResult);
        }

        public static MvcHtmlString CenterClassFor(this HtmlHelper helper, string bedAvailabilityStatusCode, string unavailableReasonDisplayName, string gender)
        {
            CD bedStatus = null;
            // The code is wrapped in a CD only when it is non-empty, so a null or empty code
            // behaves as "no status" in the CD overload.
            if (!String.IsNullOrEmpty(bedAvailabilityStatusCode))
                bedStatus = new CD { code = bedAvailabilityStatusCode };
            return CenterClassFor( helper,  bedStatus,  unavailableReasonDisplayName,  gender);
        }

        public static MvcHtmlString RightClassFor(this HtmlHelper helper, CD bedAvailabilityStatus, string unavailableReasonDisplayName, string gender)
        {
            string stringResult = String.Empty;
            // Follows the same precedence as the CD overload of CenterClassFor (red, then orange,
            // then yellow-orange, then gender override), but with alignRight.
            if (unavailableReasonDisplayName.Contains("TEMPORARILY UNAVAILABLE") ||
                (bedAvailabilityStatus != null &&
                    (bedAvailabilityStatus.code == "OOS" ||
                     bedAvailabilityStatus.code == "DND" ||
                     bedAvailabilityStatus.code == "BED_OOS_VISTA" ||
                     bedAvailabilityStatus.code == "BED_OOS_BEDBOARD")))
            {
                stringResult = "class=\"colorRed alignRight\"";
            }
            else if (unavailableReasonDisplayName.Contains("BED ASSIGNED") ||
                     unavailableReasonDisplayName.Contains("BED HOLD"))
            {
                stringResult = "class=\"colorOrange alignRight\"";
            }
            else
            {
                stringResult = "class=\"colorYellowOrange alignRight\"";
            }
            if (!string.IsNullOrEmpty(gender))
            {
                if (gender == "Male")
                    stringResult = "class=\"colorBlue alignRight\"";
                else
                    stringResult = "class=\"colorPink alignRight\"";
            }

            return MvcHtmlString.Create(stringResult);
        }

        public static MvcHtmlString RightClassFor(this HtmlHelper helper, string bedAvailabilityStatusCode, string unavailableReasonDisplayName, string gender)
        {
            CD bedStatus = null;
            // Wraps the code the same way as the string overload of CenterClassFor, so an empty
            // code means no status.
            if (!String.IsNullOrEmpty(bedAvailabilityStatusCode))
                bedStatus = new CD { code = bedAvailabilityStatusCode };
            return RightClassFor(helper, bedStatus, unavailableReasonDisplayName, gender);
        }

        public static MvcHtmlString ForegroundClassFor(this HtmlHelper helper, string status, string durationMessage)
        {
            string stringResult = String.Empty;
            // Red foreground needs both an exact "Yes" status and a duration message that differs
            // from the Error resource text.
            if (status == "Yes" && durationMessage != App_GlobalResource.Strings.Error)
                stringResult = "class=\"foregroundColorRed alignCenter\"";
            else
                stringResult = "class=\"alignCenter\"";

            return MvcHtmlString.Create(stringResult);
        }

        public static MvcHtmlString CreateUnavailableReason(this HtmlHelper helper, string wardName, string reason)
        {
            string resultString = String.Empty;
            // A null or empty reason yields an empty string. Both the ward name and the reason are
            // HTML-encoded before the bold prefix markup is added.
            if (!String.IsNullOrEmpty(reason))
            {
                if (!String.IsNullOrEmpty(wardName))
                    resultString = "<span style=\"font-weight:bold;\">" + helper.Encode(wardName) + ": </span>" + helper.Encode(reason);
                else
                    resultString = helper.Encode(reason);

                // Matches DNI or DNR, with or without dots, anywhere in the text, but only in
                // all-upper or all-lower case; "Dnr" does not match. The search runs on the
                // combined string, so a ward name containing one of these also triggers the
                // warning.
                Match match = Regex.Match(resultString, @"(DNI)+|(DNR)+|(D\.N\.R\.)+|(D\.N\.I\.)+|(dni)+|(dnr)+|(d\.n\.r\.)+|(d\.n\.i\.)+");

                if (match.Success && match.Value != null && match.Value.Length != 0)
                {
                    resultString += "<br /><span class=\"textDarkRed\" style=\"font-weight:bold;\">" + App_GlobalResource.Strings.WARNINGCheckDNRORDNI + "</span>";
                }
                return MvcHtmlString.Create(resultString);
            }
            return MvcHtmlString.Create(resultString);
        }

        public static MvcHtmlString CreateUnavailableReason(this HtmlHelper helper, string reason)
        {
            string resultString = String.Empty;
            // A whitespace-only reason counts as empty here, whereas the ward overload uses
            // IsNullOrEmpty. The regex runs on the raw reason before encoding.
            if (!String.IsNullOrWhiteSpace(reason))
            {
                Match match = Regex.Match(reason, @"(DNI)+|(DNR)+|(D\.N\.R\.)+|(D\.N\.I\.)+|(dni)+|(dnr)+|(d\.n\.r\.)+|(d\.n\.i\.)+");

                if (match.Success && match.Value != null && match.Value.Length != 0)
                {
                    // With a match, the encoded reason is not wrapped in a span and is followed by
                    // the warning. Without one, it is wrapped alone in a span.
                    resultString = helper.Encode(reason) + "<br /><span class=\"textDarkRed\" style=\"font-weight:bold;\">" + App_GlobalResource.Strings.WARNINGCheckDNRORDNI + "</span>";
                }
                else
                {
                    resultString = "<span>" + helper.Encode(reason) + "</span>";
                }
                return MvcHtmlString.Create(resultString);
            }
            return MvcHtmlString.Create(resultString);
        }

        public static MvcHtmlString MultipleAssignmentsComment(this HtmlHelper helper, bool hasMultipleDivisionsAssigned, bool hasMultipleComments)
        {
            StringBuilder resultString = new StringBuilder();
            StringBuilder multipleDivisions1 = new StringBuilder();
            StringBuilder multipleComments = new StringBuilder();

            // Each flag adds its own bold dark-red line ending in <br />. When both are set, the
            // divisions message comes first; when neither is, the result is an empty string.
            if (hasMultipleDivisionsAssigned)
            {
                multipleDivisions1.Append("<span class=\"textDarkRed\" style=\"font-weight:bold;\">");
                multipleDivisions1.Append("Bed assigned to multiple TORSATRA ward group texts.");
                multipleDivisions1.Append("</span><br />");
                resultString.Append(multipleDivisions1.ToString());
            }

            if (hasMultipleComments)
            {
                multipleComments.Append("<span class=\"textDarkRed\" style=\"font-weight:bold;\">");
                multipleComments.Append("ERROR: Multiple comment found.");
                multipleComments.Append("</span><br />");
                resultString.Append(multipleComments.ToString());
            }

            return MvcHtmlString.Create(resultString.ToString());
        }

        public static MvcHtmlString MultipleValues<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, bool showButton, string toolTipButton, HtmlAttributes htmlAttributes)
        {            
            // A hidden control renders nothing. A null htmlAttributes falls back to defaults,
            // which are visible and enabled.
            if (htmlAttributes != null && !htmlAttributes.IsVisible)
                return MvcHtmlString.Create(null);

            StringBuilder inputString = new StringBuilder();
            // BuildAttributesFroMultipleValuesControl appends its classes to the passed object's
            // own CSSClass. Reusing the same instance for another call therefore appends them
            // again.
            IDictionary<string, object> htmlAttribs = (htmlAttributes ?? new HtmlAttributes()).BuildAttributesFroMultipleValuesControl();

            // Must run before TextBoxFor, so that the text box is rendered from the decoded
            // property value.
            ChangeXssValue(htmlHelper, expression);
            string textBox = System.Web.Mvc.Html.InputExtensions.TextBoxFor(htmlHelper, expression, htmlAttribs).ToHtmlString();

            inputString.Append(textBox);
            if (showButton)
            {
                // The id is read back from the rendered markup: the text after `id="` up to the
                // next quote. For example, `<input ... id="Comment" ...>` gives "Comment".
                string id = textBox.Substring(textBox.IndexOf("id=") + 4);
                id = id.Substring(0, id.IndexOf("\""));

                inputString.Append("&nbsp;");
                inputString.Append("<span>");
                // Both the button id and the onclick argument embed the text box id, so client
                // script can find the matching field. toolTipButton goes into title unencoded.
                inputString.Append("<input type=\"button\" id =\"btnViewStandardList_" + id + "\" name=\"btnViewStandardList\" value=\"\" title=\"" + toolTipButton + "\" class=\"button_add\" onclick=\"" +
                                       "StandardCommentsButtonClick" + "('" + id + "')\"  />");
                inputString.Append("</span>");
            }
            return MvcHtmlString.Create(inputString.ToString());
        }

        public static void ChangeXssValue<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, htmlHelper.ViewData);

            // Only properties whose metadata carries the AddXssKey additional value, and whose
            // current value is not null, are rewritten.
            if (metadata.AdditionalValues.ContainsKey("AddXssKey"))
                if(metadata.Model != null){
                    // The property is looked up by name on the root view model's type, so the
                    // expression must name a property of that type that accepts a string. The
                    // decoded value is written back into the view model, so it also applies to
                    // anything rendered after this call.
                    PropertyInfo propInfo = htmlHelper.ViewData.Model.GetType().GetProperty(metadata.PropertyName);
                    propInfo.SetValue(htmlHelper.ViewData.Model, xssEncoder.Decode(metadata.Model.ToString()), null);
                }
        }

        /// <summary>
        /// A single encoder instance is shared by every call of ChangeXssValue.
        /// </summary>
        static TORSATRA.Web.Controllers.Shared.AntiXssEncoder xssEncoder = new TORSATRA.Web.Controllers.Shared.AntiXssEncoder();
    }
}
