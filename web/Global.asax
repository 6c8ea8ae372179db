<%@ Application Inherits="ASP.global_asax" ClassName="LPWASInterface.GlobalAsax" Language="C#" %>
