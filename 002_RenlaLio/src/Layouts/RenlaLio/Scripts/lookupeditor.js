// Client side of the lookup entity editor (CommonLookupEntityEditor) and its picker dialog: the
// editor opens the dialog in a window, the dialog hands the chosen item's text back into the
// editor's text input, and the server resolves that text on postback (ValidateEntity).

// Opens the picker dialog for the editor whose text input has the id inputId.
function LookupEditor_OpenPicker(inputId, dialogUrl)
{
    var url = dialogUrl + (dialogUrl.indexOf("?") < 0 ? "?" : "&") + "LookupEditor=" + encodeURIComponent(inputId);
    window.open(url, "LookupPicker", "width=640,height=480,resizable=yes,scrollbars=yes");
    return false;
}

// Runs in the dialog window: puts the chosen text into the opener's editor (after the texts
// already there when the editor takes several) and closes the dialog.
function LookupEditor_Return(inputId, text, multiSelect)
{
    var input = window.opener.document.getElementById(inputId);
    input.value = multiSelect && input.value ? input.value + "; " + text : text;
    window.close();
}
