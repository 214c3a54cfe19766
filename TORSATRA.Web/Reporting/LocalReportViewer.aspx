<%@ Page Language="C#" Inherits="TORSATRA.Web.Reporting.LocalReportViewer" %>
<%@ Register Assembly="Microsoft.ReportViewer.WebForms" Namespace="Microsoft.Reporting.WebForms" TagPrefix="rsweb" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>TORSATRA report</title>
    <style>
        body { font-family: sans-serif; }
        td, th { border: 1px solid #ccc; padding: 0.2em 0.5em; }
        .error { color: #b00; }
    </style>
    <script type="text/javascript">
        // The viewer takes the window's height below it.
        function ResizeForm() {
            var viewer = document.getElementById('rvLocal');
            if (viewer) viewer.style.minHeight = (window.innerHeight - viewer.offsetTop) + 'px';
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
            <asp:HyperLink ID="homeLink" runat="server" NavigateUrl="~/Admin" />
            <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/Account/LogOff" Text="Log off" />
        </p>
        <div id="divWhiteboardTitle" runat="server" style="display:none">
            <h2>Ward Whiteboard: <asp:Label ID="lblFacilityCode" runat="server" /> <asp:Label ID="lblSelectedDivisionName" runat="server" /></h2>
            <p>Updated <asp:Label ID="lblLastUpdatedDate" runat="server" /> <asp:Label ID="lblFacilitySiteCodeTimeZone" runat="server" /></p>
        </div>
        <div id="divWardOccupancyTitle" runat="server" style="display:none">
            <h2>Ward Occupancy: <asp:Label ID="lblOccupancySelectedDivision" runat="server" /></h2>
            <p>Updated <asp:Label ID="lblOccupancyLastUpdate" runat="server" /> <asp:Label ID="lblOccupancyTimeZone" runat="server" /></p>
        </div>
        <h2 id="reportName" runat="server"></h2>
        <rsweb:ReportViewer ID="rvLocal" runat="server" ProcessingMode="Local" OnReportError="ReportViewerControl_ReportError" />
    </form>
</body>
</html>
