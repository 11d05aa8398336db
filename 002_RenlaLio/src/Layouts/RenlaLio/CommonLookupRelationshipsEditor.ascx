<%@ Control Language="C#" Inherits="RenlaLio.Layouts.RenlaLio.CommonLookupRelationshipsEditor, RenlaLio" %>
<%@ Register TagPrefix="wssawc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<wssawc:InputFormSection ID="inputSectionLookupRelationships" Title="Relationship" Description="Keep the lookup list's items in step with the items that look them up." runat="server">
<% bool cascade, restrict, enforce, isRelationship; GetDeleteBehaviorInternal(out cascade, out restrict, out enforce, out isRelationship); %>
<% if (IsRelationshipCheckboxVisible) { %>
    <p><input type="checkbox" id="IsRelationship" name="IsRelationship" <%= isRelationship ? "checked=\"checked\"" : "" %> />
    <label for="IsRelationship">Show this column in the lookup list's relationships</label></p>
<% } %>
<% if (IsRIPanelVisible) { %>
    <p><input type="checkbox" id="EnforceRI" name="EnforceRI" <%= enforce ? "checked=\"checked\"" : "" %> />
    <label for="EnforceRI">Enforce relationship behavior</label></p>
    <p><input type="radio" id="RestrictDelete" name="ChooseRelationshipDeleteBehavior" value="Restrict" <%= restrict ? "checked=\"checked\"" : "" %> />
    <label for="RestrictDelete">Restrict delete</label>
    <input type="radio" id="CascadeDelete" name="ChooseRelationshipDeleteBehavior" value="Cascade" <%= cascade ? "checked=\"checked\"" : "" %> />
    <label for="CascadeDelete">Cascade delete</label></p>
<% } %>
</wssawc:InputFormSection>
