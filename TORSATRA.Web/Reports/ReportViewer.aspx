<%@ Page Language="C#" Inherits="TORSATRA.Web.Reports.ReportViewer" %>
<%@ Register Assembly="Microsoft.ReportViewer.WebForms" Namespace="Microsoft.Reporting.WebForms" TagPrefix="rsweb" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>TORSATRA report</title>
    <style>
        body { font-family: sans-serif; }
        td, th { border: 1px solid #ccc; padding: 0.2em 0.5em; }
        .error { color: #b00; }
    </style>
    <script type="text/javascript">
        // The viewer takes the window's height below it.
        function ResizeForm() {
            var viewer = document.getElementById('ReportViewerControl');
            if (viewer) viewer.style.minHeight = (window.innerHeight - viewer.offsetTop) + 'px';
        }
        function ResizeFormPostBack(title) {
            document.title = title;
            ResizeForm();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="scriptM" runat="server" />
        <p>
            <asp:HyperLink ID="facilityHomeLink" runat="server" NavigateUrl="~/" /> |
            <asp:HyperLink ID="iconsHomeLink" runat="server" NavigateUrl="~/IconLibrary" /> |
            <asp:HyperLink ID="informationHomeLink" runat="server" NavigateUrl="~/Admin" /> |
            <asp:HyperLink ID="homeLink" runat="server" />
            <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/Account/LogOff" Text="Log off" />
        </p>
        <h2 id="reportName" runat="server"></h2>
        <div id="txtInactive" runat="server" class="error"></div>
        <rsweb:ReportViewer ID="ReportViewerControl" runat="server" OnReportError="ReportViewerControl_ReportError" />
    </form>
</body>
</html>
