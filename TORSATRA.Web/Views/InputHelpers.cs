using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Linq.Expressions;
using TORSATRA.Utils;
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using TORSATRA.Web.Controllers.Shared;
using System.Web.Script.Serialization;

namespace TORSATRA.Web.Views
{
    /// <summary>
    /// Extension methods only; the class holds no per-request state, so its two static fields are
    /// shared by every request in the application.
    /// </summary>
    public static class InputHelpers
    {      
        /// <summary>
        /// ViewData key that NamedValidationSummary reads to decide which named form's summary to
        /// render.
        /// </summary>
        public static readonly string FormNameKey = "FormName";
        /// <summary>
        /// One encoder instance shared by every call to CustomXssDropDownListFor.
        /// </summary>
        private static AntiXssEncoder xssEncoder = new AntiXssEncoder();
        
        #region Action botton helpers

        /// <summary>
        /// Shortest overload: adds no extra attributes, passing an empty attribute string on to the
        /// next overload.
        /// </summary>
        public static MvcHtmlString CustomActionButton<TController>(this UrlHelper url, Expression<Func<TController, ActionResult>> actionSelector, string name, string buttonText) where TController : Controller
        {
            return CustomActionButton<TController>(url, actionSelector, name, buttonText, "");
        }

        /// <summary>
        /// htmlAttributesString is copied into the tag exactly as given, between the value
        /// attribute and onclick.
        /// </summary>
        public static MvcHtmlString CustomActionButton<TController>(this UrlHelper url, Expression<Func<TController, ActionResult>> actionSelector, string name, string buttonText, string htmlAttributesString) where TController : Controller
        {

            string action;
            string controller;
            // No prior route values exist here, so the dictionary comes wholly from the selector's
            // arguments.
            RouteValueDictionary routeValues = GetRouteValues<TController>(null, actionSelector, out controller, out action);

            // The name and the visible text are attribute-encoded, and the URL from url.Action is
            // escaped for the onclick script by GetLocationScriptValue; clicking sets
            // location.href, so the browser issues a GET to that URL.
            string button = @"<input type=""button"" name=""" + System.Web.HttpUtility.HtmlAttributeEncode(name) + @""" value=""" + System.Web.HttpUtility.HtmlAttributeEncode(buttonText) + @"""  " + htmlAttributesString + @" onclick=""location.href='" + GetLocationScriptValue(url.Action(action, controller, routeValues)) + @"'""/>";

            return MvcHtmlString.Create(button);

        }

        /// <summary>
        /// Same button as the other overloads, but extra route values can be given as an anonymous
        /// object, for example new { page = 2 }.
        /// </summary>
        public static MvcHtmlString CustomActionButton<TController>(this UrlHelper url, Expression<Func<TController, ActionResult>> actionSelector, string name, string buttonText, object routeValues) where TController : Controller
        {
            string action;
            string controller;
            // The selector's arguments join the routeValues object, whose values come first.
            RouteValueDictionary values = GetRouteValues<TController>(new RouteValueDictionary(routeValues), actionSelector, out controller, out action);

            // Unlike the string overload, this markup has no slot for extra attributes.
            string button = @"<input type=""button"" name=""" + System.Web.HttpUtility.HtmlAttributeEncode(name) + @""" value=""" + System.Web.HttpUtility.HtmlAttributeEncode(buttonText) + @""" onclick=""location.href='" + GetLocationScriptValue(url.Action(action, controller, values)) + @"'""/>";

            return MvcHtmlString.Create(button);

        }

        /// <summary>
        /// The URL sits inside a single-quoted JavaScript string that itself sits inside a
        /// double-quoted HTML attribute, so it is JavaScript-escaped first and attribute-encoded
        /// second; the browser undoes the attribute encoding before running the script, which is
        /// why this order is used.
        /// </summary>
        private static string GetLocationScriptValue(string location)
        {
            return System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(location));
        }
        #endregion

        /// <summary>
        /// Counter behind the generated date-picker ids; it is static, so it keeps rising across
        /// all views and requests for the life of the application rather than restarting per page.
        /// </summary>
        private static int dSufix = 1;

        /// <summary>
        /// DateTime control for DAP
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomDateFor<TModel, TProperty>(
             this HtmlHelper<TModel> htmlHelper,
             Expression<Func<TModel, TProperty>> expression)
        {
            // The first call yields id "datepicker1", the next "datepicker2", and so on; the
            // post-increment reads the value before raising it.
            string id = "datepicker" + dSufix++;
            // The editor keeps the property's name, so the posted date binds to the model; only its
            // id is the generated one.
            string control = EditorExtensions.EditorFor(htmlHelper, expression, new { htmlAttributes = new { id = id } }).ToString() + GetScript(id);//this in case form load, this preserve control old value error       
            return MvcHtmlString.Create(control);
        }

        private static string GetScript(string name)
        {
            // Emits a jQuery ready handler that attaches the jQuery UI datepicker to the element
            // with the given id, so it runs after the page has loaded.
            return "<script type='text/javascript'>$(function(){$('#" + name + "').datepicker();});</script>";
        }

        /// <summary>
        /// TimePicker con Control propio pero usando cascading o misma idea que cascading
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="hourExpression"></param>
        /// <param name="minuteExpression"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomTimePickerFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> hourExpression, Expression<Func<TModel, TProperty>> minuteExpression)
        {
            // A null HtmlAttributes skips the visibility check and gives both drop-downs no extra
            // attributes.
            return CustomTimePickerFor(htmlHelper, hourExpression, minuteExpression,null);
        }

        /// <summary>
        /// TimePicker con Control propio pero usando cascading o misma idea que cascading
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="hourExpression"></param>
        /// <param name="minuteExpression"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomTimePickerFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> hourExpression, Expression<Func<TModel, TProperty>> minuteExpression,HtmlAttributes htmlAttributes)
        {
            // A hidden control renders nothing at all, and the model values are left unpadded.
            if(htmlAttributes!=null && !htmlAttributes.IsVisible){
                return MvcHtmlString.Create(null);
            }

            IDictionary<string, object> dictionary = null;
            if(htmlAttributes!=null){
                // The same attribute dictionary is later applied to both the hour and the minute
                // drop-down.
                dictionary = htmlAttributes.BuildAttributes();
            }
            //Obtiene nombre propiedad
            MemberExpression propHour = (MemberExpression)hourExpression.Body;
            // Both expressions must be plain member accesses such as m => m.Hour; any other body
            // makes these casts throw InvalidCastException.
            MemberExpression propMinute = (MemberExpression)minuteExpression.Body;
            // One value parameter is shared by both setter lambdas; each lambda also reuses its
            // own expression's model parameter, so the assignment is bound to the same variable
            // the member access uses.
            ParameterExpression valueParam = Expression.Parameter(typeof(TProperty), "value");//Define entrada por valor
            // Builds (model, value) => model.Hour = value from the getter expression, so the
            // helper can write a value back into the property it was given.
            Expression<Action<TModel, TProperty>> updateExpressionHour = Expression.Lambda<Action<TModel, TProperty>>(
                Expression.Assign(propHour, valueParam), hourExpression.Parameters[0], valueParam);
            Expression<Action<TModel, TProperty>> updateExpressionMinute = Expression.Lambda<Action<TModel, TProperty>>(
                Expression.Assign(propMinute, valueParam), minuteExpression.Parameters[0], valueParam);
           
            //Compila expression y crea lambda action
            Action<TModel, TProperty> updateHour = updateExpressionHour.Compile();
            Action<TModel, TProperty> updateMinute = updateExpressionMinute.Compile();
            //////

            //Get VMODEL y propiedades////////
            TModel model = htmlHelper.ViewData.Model;
            // Reads the current values from the view's model; if the model is null, the compiled
            // member access throws NullReferenceException.
            TProperty hourValue = hourExpression.Compile().Invoke(model);
            TProperty minuteValue = minuteExpression.Compile().Invoke(model);
            ////

            /////establece hora y minuto formateado a 2 posiciones si es string///////
            if (hourValue is string)
            {
                String value = (String)Convert.ChangeType(hourValue, typeof(String));
                // Only strings of length one are padded: "7" becomes "07" and is written back into
                // the model, while "12", "" and non-string properties are left as they are.
                if (value.Length == 1)
                {
                    value = "0" + value;
                    // The padded value is stored in the model before the drop-downs are built, so
                    // DropDownListFor reads "07" rather than "7".
                    updateHour(model, (TProperty)Convert.ChangeType(value, typeof(TProperty)));//This is for preserve server values
                    
                }
            }
            if (minuteValue is string)
            {
                String value = (String)Convert.ChangeType(minuteValue, typeof(String));
                if (value.Length == 1)
                {
                    value = "0" + value;
                    updateMinute(model, (TProperty)Convert.ChangeType(value, typeof(TProperty)));//This is for preserve server values
                    
                }
            }
            ///////
            string timePicker = SelectExtensions.DropDownListFor(htmlHelper, hourExpression, new SelectList(TimeLists.HourList),dictionary).ToString()
                                + ":" + SelectExtensions.DropDownListFor(htmlHelper, minuteExpression, new SelectList(TimeLists.MinuteList),dictionary).ToString();
            // The output is the hour drop-down, a colon, then the minute drop-down, with options
            // from TimeLists.HourList and TimeLists.MinuteList.
            return MvcHtmlString.Create(timePicker);
        }

        
        public static MvcHtmlString CustomTimePickerWithLabelFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> hourExpression, Expression<Func<TModel, TProperty>> minuteExpression,HtmlAttributes labelHourHtmlAttributes,HtmlAttributes dropDownHourHtmlAttributes,HtmlAttributes labelMinuteHtmlAttributes,HtmlAttributes dropDownMinuteHtmlAttributes)
        {
            // Each of the four HtmlAttributes is optional; a null one leaves its label or
            // drop-down without extra attributes.
            IDictionary<string, object> dictionaryLH = null;
            if(labelHourHtmlAttributes!=null){
                dictionaryLH = labelHourHtmlAttributes.BuildAttributes();
            }
            // If either drop-down is hidden the whole picker, labels included, renders nothing,
            // and the padding below is skipped.
            if (dropDownHourHtmlAttributes != null && !dropDownHourHtmlAttributes.IsVisible)
            {
                return MvcHtmlString.Create(null);
            }

            IDictionary<string, object> dictionaryDDH = null;
            if (dropDownHourHtmlAttributes != null)
            {
                dictionaryDDH = dropDownHourHtmlAttributes.BuildAttributes();
            }
            IDictionary<string, object> dictionaryLM = null;
            if (labelMinuteHtmlAttributes != null)
            {
                dictionaryLM = labelMinuteHtmlAttributes.BuildAttributes();
            }
            if (dropDownMinuteHtmlAttributes != null && !dropDownMinuteHtmlAttributes.IsVisible)
            {
                return MvcHtmlString.Create(null);
            }

            IDictionary<string, object> dictionaryDDM = null;
            if (dropDownMinuteHtmlAttributes != null)
            {
                dictionaryDDM = dropDownMinuteHtmlAttributes.BuildAttributes();
            }
            //Obtiene nombre propiedad
            MemberExpression propHour = (MemberExpression)hourExpression.Body;
            MemberExpression propMinute = (MemberExpression)minuteExpression.Body;
            ParameterExpression valueParam = Expression.Parameter(typeof(TProperty), "value");//Define entrada por valor
            Expression<Action<TModel, TProperty>> updateExpressionHour = Expression.Lambda<Action<TModel, TProperty>>(
                Expression.Assign(propHour, valueParam), hourExpression.Parameters[0], valueParam);
            Expression<Action<TModel, TProperty>> updateExpressionMinute = Expression.Lambda<Action<TModel, TProperty>>(
                Expression.Assign(propMinute, valueParam), minuteExpression.Parameters[0], valueParam);
           
            //Compila expression y crea lambda action
            Action<TModel, TProperty> updateHour = updateExpressionHour.Compile();
            Action<TModel, TProperty> updateMinute = updateExpressionMinute.Compile();
            //////

            //Get VMODEL y propiedades////////
            TModel model = htmlHelper.ViewData.Model;
            // The padding steps below match CustomTimePickerFor: a one-character string is
            // zero-padded in the model before the drop-downs read it.
            TProperty hourValue = hourExpression.Compile().Invoke(model);
            TProperty minuteValue = minuteExpression.Compile().Invoke(model);
            ////

            /////establece hora y minuto formateado a 2 posiciones si es string///////
            if (hourValue is string)
            {
                String value = (String)Convert.ChangeType(hourValue, typeof(String));
                if (value.Length == 1)
                {
                    value = "0" + value;
                    updateHour(model, (TProperty)Convert.ChangeType(value, typeof(TProperty)));//This is for preserve server values
                    
                }
            }
            if (minuteValue is string)
            {
                String value = (String)Convert.ChangeType(minuteValue, typeof(String));
                if (value.Length == 1)
                {
                    value = "0" + value;
                    updateMinute(model, (TProperty)Convert.ChangeType(value, typeof(TProperty)));//This is for preserve server values
                    
                }
            }
            ///////
            string timePicker =  LabelFor(htmlHelper, hourExpression, "H", dictionaryLH)+ " "
                                + SelectExtensions.DropDownListFor(htmlHelper, hourExpression, new SelectList(TimeLists.HourList),dictionaryDDH).ToString()
                                + " " + LabelFor(htmlHelper, minuteExpression, "M", dictionaryLM)+ " "
                                + SelectExtensions.DropDownListFor(htmlHelper, minuteExpression, new SelectList(TimeLists.MinuteList),dictionaryDDM).ToString();
            // The order is label "H", hour drop-down, label "M", minute drop-down, separated by
            // spaces; the labels come from the private LabelFor, so an attribute dictionary
            // without a "for" key points each label at its own field's id.
            return MvcHtmlString.Create(timePicker);
        }

		/// <summary>
        /// DateTimePicker  con Control propio pero usando cascading o misma idea que cascading
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="hourExpression"></param>
        /// <param name="minuteExpression"></param>
        /// <param name="secondExpression"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomDateTimePickerFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> hourExpression, Expression<Func<TModel, TProperty>> minuteExpression
                                                           ,Expression<Func<TModel, TProperty>> secondExpression)
        {
            // Unlike the time pickers, this takes no attributes and does no zero-padding: three
            // drop-downs for hour, minute and second joined by colons, with each MvcHtmlString
            // turned into its markup by the string concatenation.
            string timePicker = SelectExtensions.DropDownListFor(htmlHelper, hourExpression, new SelectList(TimeLists.HourList))
                                + ":" + SelectExtensions.DropDownListFor(htmlHelper, minuteExpression, new SelectList(TimeLists.MinuteList))
                                + ":" + SelectExtensions.DropDownListFor(htmlHelper, secondExpression, new SelectList(TimeLists.SecondList)); ;
            return MvcHtmlString.Create(timePicker);
        }

		/// <summary>
        /// DateTimePicker Control propio pero usando cascading o misma idea que cascading
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="hourExpression"></param>
        /// <param name="minuteExpression"></param>
        /// <param name="secondExpression"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomDateTimePickerWithLabelFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> hourExpression, Expression<Func<TModel, TProperty>> minuteExpression
                                                           , Expression<Func<TModel, TProperty>> secondExpression)
        {
            // Labels "H", "M" and "S" each precede their drop-down, using the standard
            // LabelExtensions.LabelFor, so each label's for attribute is the matching field's id.
            string timePicker = LabelExtensions.LabelFor(htmlHelper, hourExpression, "H") + " "
                                + SelectExtensions.DropDownListFor(htmlHelper, hourExpression, new SelectList(TimeLists.HourList)) + " "
                                + LabelExtensions.LabelFor(htmlHelper, minuteExpression, "M") + " "
                                + SelectExtensions.DropDownListFor(htmlHelper, minuteExpression, new SelectList(TimeLists.MinuteList)) + " "
                                + LabelExtensions.LabelFor(htmlHelper, secondExpression, "S") + " "
                                + SelectExtensions.DropDownListFor(htmlHelper, secondExpression, new SelectList(TimeLists.SecondList));
            return MvcHtmlString.Create(timePicker);
        }

        public static MvcHtmlString CustomDatePickerFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
             Expression<Func<TModel, TProperty>> expression, HtmlAttributes htmlAttributes)
        {
            // A null argument is treated as default attributes, so the visibility and enabled
            // checks below always have an object to read.
            if(htmlAttributes == null){
                htmlAttributes = new HtmlAttributes();
            }
            if (!htmlAttributes.IsVisible)
            {
                return MvcHtmlString.Create(null);
            }

            // Date inputs use the date-time flavour of the attribute builder, not the plain
            // BuildAttributes.
            IDictionary<string, object> dictionary = htmlAttributes.BuildAttributesForDateTime();
            // A disabled picker is a plain text box without the CalendarButton markup.
            if (!htmlAttributes.IsEnabled)
            {
                return InputExtensions.TextBoxFor(htmlHelper, expression, dictionary);          
            }

            // When enabled, the CalendarButton markup from the attributes is placed directly after
            // the text box.
            string control = InputExtensions.TextBoxFor(htmlHelper, expression, dictionary).ToHtmlString() + htmlAttributes.CalendarButton;
            return MvcHtmlString.Create(control);
        }

        /// <summary>
        /// This helper allow a progress bar 
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="htmlHelper"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomProgressBar(this HtmlHelper htmlHelper, int value, HtmlAttributes htmlAttributes = null)
        {
            // The value is used as a percentage directly; GetCustomProgressBarHtml clamps it to
            // the range 0 to 100.
            return MvcHtmlString.Create(GetCustomProgressBarHtml(htmlAttributes, value));
        }

        /// <summary>
        /// This helper allow a progress bar 
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="htmlHelper"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomProgressBarFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
             Expression<Func<TModel, TProperty>> expression, HtmlAttributes htmlAttributes = null)
        {
            TModel model = htmlHelper.ViewData.Model;
            int percent = 0;
            float fraction = 0;
            // int values are already percentages: 45 shows as 45%.
            if (typeof(TProperty) == typeof(int)) {
                percent = (int)Convert.ChangeType(expression.Compile().Invoke(model), typeof(int));
            }
            else if ( typeof(TProperty) == typeof(float))
            {
                // float values are fractions: 0.456 becomes 45.6, which the int cast truncates to
                // 45.
                percent = (int)((float)Convert.ChangeType(expression.Compile().Invoke(model), typeof(float)) * 100);
            }
            else if (typeof(TProperty) == typeof(string))
            {
                // Strings are parsed as fractions with float.TryParse under the current culture:
                // "0.5" gives 50.
                if (float.TryParse((string)Convert.ChangeType(expression.Compile().Invoke(model), typeof(string)), out fraction))
                {
                    percent = (int)(fraction * 100);
                }
                else {
                    // Only an unparsable string throws; other property types, such as double or
                    // decimal, fall through with percent left at 0.
                    throw new System.ArgumentException("Expression member must be of type int or float", "expression");
                }
            }

            return MvcHtmlString.Create(GetCustomProgressBarHtml(htmlAttributes, percent));
        }

        /// <summary>
        /// This function concatenate the html for some inputs like CustomDatePickerFor, CustomProgressBarFor
        /// </summary>
        /// <param name="htmlAttributes"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string GetCustomProgressBarHtml(HtmlAttributes htmlAttributes, int value)
        {
            // Clamping: 150 is shown as 100 and -5 as 0.
            if (value > 100)
            {
                value = 100;
            }
            if (value < 0)
            {
                value = 0;
            }

            // A non-null HtmlAttributes passed in is changed in place: a height is added to its
            // Style and "progress" is appended to its CSSClass, so reusing one instance appends
            // "progress" again on each call.
            if (htmlAttributes == null)
            {
                htmlAttributes = new HtmlAttributes();
            }
            //The height 14 is to complete the bar height
            if (string.IsNullOrEmpty(htmlAttributes.Style))
            {
                htmlAttributes.Style = "";
            }
            // Any style already naming a height keeps it; otherwise " height: 14px" is appended.
            if (!htmlAttributes.Style.Contains("height"))
            {
                htmlAttributes.Style += " height: 14px";
            }
            // The "progress" class is always present, either alone or after the existing classes.
            if(string.IsNullOrEmpty(htmlAttributes.CSSClass))
            {
                htmlAttributes.CSSClass = "progress";
            }
            else
            {
                htmlAttributes.CSSClass += " progress";
            }

            // The div carries the clamped value both in data-value and as its visible "N%" text,
            // followed by the ProgressBar markup from the attributes.
            string control = "<div data-value=" + value + " " + HtmlAttributes.GetAttributes(htmlAttributes.BuildAttributesId()) + @">
                            <span>" + value + @"%</span>
                           </div>" + htmlAttributes.ProgressBar;
            return control;
        }

        /// <summary>
        /// DateTime control for DAP
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomDatePickerFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
             Expression<Func<TModel, TProperty>> expression)
        {
            // Passing null here makes the main overload use default HtmlAttributes.
            return CustomDatePickerFor(htmlHelper, expression, null);
        }

		/////// Controles UIHelper //////
        public static MvcHtmlString CustomCheckBoxFor<TModel>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, Boolean>> expression, HtmlAttributes htmlAttributes)
        {
            // Null attributes give the standard check box without the visibility check.
            if (htmlAttributes == null)
            {
                return InputExtensions.CheckBoxFor(htmlHelper, expression);
            }
            // A hidden check box renders nothing.
            if (!htmlAttributes.IsVisible)
            {
                return MvcHtmlString.Create(null);
            }
            IDictionary<string, object> dictionary = htmlAttributes.BuildAttributes();
            return InputExtensions.CheckBoxFor(htmlHelper, expression, dictionary);
        }

        /// <summary>
        /// It doesn't encode the label, this allow to put images or all you want :)
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="html"></param>
        /// <param name="expression"></param>
        /// <param name="labelText"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomLabelFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, string labelText, object htmlAttributes)
        {
            // With no attributes the standard LabelExtensions.LabelFor is used; otherwise the
            // anonymous object is turned into a dictionary and the private LabelFor below builds
            // the tag.
            if (htmlAttributes == null)
            {
                return LabelExtensions.LabelFor(html, expression,labelText);
            }
         
            // new RouteValueDictionary turns an anonymous object like new { @class = "x" } into
            // key/value pairs.
            return LabelFor(html, expression, labelText, new RouteValueDictionary(htmlAttributes));
        }

		private static MvcHtmlString LabelFor<TModel, TValue>(
            this HtmlHelper<TModel> html,
            Expression<Func<TModel, TValue>> expression,
            string labelText,
            IDictionary<string, object> htmlAttributes) {
            // The field name is the expression's text, for example "Address.City" for m =>
            // m.Address.City, used to build the label's for attribute.
            string htmlFieldName = ExpressionHelper.GetExpressionText(expression);
            // A null or empty label text produces no label at all, not an empty label tag.
            if (string.IsNullOrEmpty(labelText)) {
                return MvcHtmlString.Empty;
            }

            TagBuilder tag = new TagBuilder("label");
            tag.MergeAttributes(htmlAttributes);
            // A caller-supplied "for" wins; otherwise the label points at the field's full id,
            // which takes any template prefix into account.
            if (htmlAttributes == null || !htmlAttributes.ContainsKey("for")) {
                tag.Attributes.Add("for", html.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldId(htmlFieldName));
            }
            // The label's content is set with SetInnerText, as text rather than as raw markup.
            tag.SetInnerText(labelText);
            return MvcHtmlString.Create(tag.ToString(TagRenderMode.Normal));
        }

  

        /// <summary>
        /// This function is when all parameters are sent and the data anotations too
        ///  Puedes encontrar los DataAnotations
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static MvcHtmlString CustomTextBoxFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
             Expression<Func<TModel, TProperty>> expression, HtmlAttributes htmlAttributes)
        {
            // Null attributes give the standard text box; the visibility check and the
            // ChangeXssValue call are both skipped on this path.
            if (htmlAttributes == null)
            {
                return InputExtensions.TextBoxFor(htmlHelper, expression);
            }
            if (!htmlAttributes.IsVisible)
            {
                return MvcHtmlString.Create(null);
            }
            // Text boxes use their own attribute builder, BuildAttributesForTextBox.
            IDictionary<string, object> dictionary = htmlAttributes.BuildAttributesForTextBox();
            // ChangeXssValue runs before TextBoxFor, so the text box is built after whatever that
            // call does to the model value.
            CustomHelpers.ChangeXssValue(htmlHelper, expression);

            return InputExtensions.TextBoxFor(htmlHelper, expression, dictionary);
        }

		///////// DROP DOWN LIST /////////////

        public static MvcHtmlString CustomDropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> selectList, string optionLabel, HtmlAttributes htmlAttributes)
        {
            // With null attributes optionLabel is ignored and the plain drop-down is returned.
            if (htmlAttributes == null)
            {
                return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList);
            }
            if (!htmlAttributes.IsVisible)
            {
                return MvcHtmlString.Create(null);
            }
            IDictionary<string, object> dictionary = htmlAttributes.BuildAttributes();
            // A null optionLabel means no empty first option; any non-null value, even an empty
            // string, is passed on as the option label.
            if (optionLabel != null)
            {
                return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList, optionLabel, dictionary);
            }
            return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList, dictionary);
        }

        public static MvcHtmlString CustomDropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> selectList, HtmlAttributes htmlAttributes)
        {
            // Convenience overload with no option label.
            return CustomDropDownListFor<TModel, TProperty>(htmlHelper, expression, selectList, null, htmlAttributes);
        }

        public static MvcHtmlString CustomXssDropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> selectList, HtmlAttributes htmlAttributes)
        {
            // Convenience overload with no option label, forwarding to the decoding version below.
            return CustomXssDropDownListFor<TModel, TProperty>(htmlHelper, expression, selectList, null, htmlAttributes);
        }

        public static MvcHtmlString CustomXssDropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> selectList, string optionLabel, HtmlAttributes htmlAttributes)
        {
            // Each item's text is passed through xssEncoder.Decode while Value and Selected are
            // kept; the projection is lazy, so the decoding runs when the drop-down enumerates the
            // list.
            var selectItemList = selectList.Select(a => new SelectListItem() { Selected = a.Selected, Value = a.Value, Text = xssEncoder.Decode(a.Text) });
            return CustomDropDownListFor<TModel, TProperty>(htmlHelper, expression, selectItemList, optionLabel, htmlAttributes);
        }

        ///////////////////////

        ///////////// NAMED VALIDATION SUMMARY ////////////////////

        public static MvcHtmlString NamedValidationSummary(this HtmlHelper htmlHelper, string name)
        {
            // The summary is rendered only when ViewData["FormName"] is set, non-empty and equal
            // to name, so on a page with several forms only the one named there shows its errors;
            // in every other case the output is empty.
            if (htmlHelper.ViewData[FormNameKey] != null && !String.IsNullOrEmpty(htmlHelper.ViewData[FormNameKey].ToString())
                && htmlHelper.ViewData[FormNameKey].ToString() == name)
            {
                return ValidationExtensions.ValidationSummary(htmlHelper);
            }
            return MvcHtmlString.Create(null);
        }

        ///////////////////////////////////////////////////////////


        /////// ACTION ROUTE VALUES //////////////
        public static RouteValueDictionary GetRouteValues<T>(RouteValueDictionary routeValues, Expression<Func<T, ActionResult>> actionSelector, out string controller, out string action)
        {
            // T is the controller type named in the selector, for example HomeController for c =>
            // c.Index().
            Type typeFromHandle = typeof(T);
            // A null dictionary is replaced with a new one, so callers can pass null when they
            // have no prior values.
            if (routeValues == null)
            {
                routeValues = new RouteValueDictionary();
            }
            // The selector must be a method call; a property access or any other body is rejected
            // with ArgumentException.
            MethodCallExpression methodCallExpression = actionSelector.Body as MethodCallExpression;
            if (methodCallExpression == null)
            {
                throw new ArgumentException("You must call a method of " + typeFromHandle.Name, "actionSelector");
            }
            // The call must be made on an instance of exactly T, not of a base or derived type.
            if (methodCallExpression.Object.Type != typeFromHandle)
            {
                throw new ArgumentException("You must call a method of " + typeFromHandle.Name, "actionSelector");
            }
            // The "Controller" suffix is removed to get the route's controller name:
            // "HomeController" gives "Home", while "Home" stays "Home".
            if (typeFromHandle.Name.EndsWith("Controller"))
            {
                controller = typeFromHandle.Name.Substring(0, typeFromHandle.Name.Length - "Controller".Length);
            }
            else
            {
                controller = typeFromHandle.Name;
            }
            action = methodCallExpression.Method.Name;
            // Arguments and method parameters are paired by position, so each argument is stored
            // under its parameter's name.
            ReadOnlyCollection<Expression> arguments = methodCallExpression.Arguments;
            ParameterInfo[] parameters = methodCallExpression.Method.GetParameters();
            var enumerable = arguments.Select((Expression a, int i) => new { Argument = a, ParamName = parameters[i].Name });
            foreach (var current in enumerable)
            {
                string paramName = current.ParamName;
                // A key already in routeValues is left alone, so values the caller supplied win
                // over the selector's arguments.
                if (!routeValues.ContainsKey(paramName))
                {
                    object value;
                    // Constants are read directly; for c => c.Edit(5), the key "id" would get the
                    // value 5.
                    if (current.Argument.NodeType == ExpressionType.Constant)
                    {
                        ConstantExpression constantExpression = current.Argument as ConstantExpression;
                        value = constantExpression.Value;
                    }
                    else
                    {
                        // Any other argument, such as a captured variable item.Id, is wrapped in a
                        // parameterless lambda, compiled and invoked, so its current value goes
                        // into the dictionary.
                        value = Expression.Lambda(current.Argument, new ParameterExpression[0]).Compile().DynamicInvoke(null);
                    }
                    // Arguments that evaluate to null are left out, so that parameter does not
                    // appear in the generated URL.
                    if(value != null){
                        routeValues.Add(paramName, value);
                    }
                }
            }

            // The returned dictionary is the caller's own instance when one was passed, now filled
            // with the added entries.
            return routeValues;
        }
        ////////////////////////////////////////////////////////////
    }
}
