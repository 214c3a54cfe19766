<%@ Page Language="C#" Inherits="TORSATRA.Web.Reporting.ReportError" %>
<!DOCTYPE html>
<html>
<head>
    <title>Report error - TORSATRA</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="scriptM" runat="server" />
        <h2>The report could not be shown</h2>
        <p><asp:Label ID="lblErrorMessage" runat="server" CssClass="error" /></p>
        <p><asp:HyperLink ID="homeLink" runat="server" NavigateUrl="~/" Text="TORSATRA home" /></p>
    </form>
</body>
</html>
