// Client side of the lookup entity editor (CommonLookupEntityEditor): its Browse link opens the
// picker dialog in a window named after the editor, and a click on a result row there puts the
// row's text into that editor; the server resolves the text on postback (ValidateEntity).

// Opens the picker dialog for the editor (text area) just before the Browse link.
function LookupEditor_OpenPicker(link)
{
    var editor = link.previousSibling;
    while (editor && editor.tagName != "TEXTAREA")
    {
        editor = editor.previousSibling;
    }
    window.open(link.href, "LookupPicker_" + editor.id, "width=640,height=480,resizable=yes,scrollbars=yes");
    return false;
}

// Runs in the dialog window: adds the text to the opener's editor (replaces it when the editor
// takes one value) and closes the dialog.
function LookupEditor_Return(editorId, text, multiSelect)
{
    var editor = window.opener.document.getElementById(editorId);
    editor.value = multiSelect && editor.value ? editor.value + "; " + text : text;
    window.close();
}

window.addEventListener("load", function ()
{
    var links = document.getElementsByTagName("a");
    for (var i = 0; i < links.length; i++)
    {
        if (links[i].href.indexOf("Picker.aspx") >= 0)
        {
            links[i].onclick = function () { return LookupEditor_OpenPicker(this); };
        }
    }
    if (window.opener && window.name.indexOf("LookupPicker_") == 0)
    {
        var editorId = window.name.substring("LookupPicker_".length);
        var multiSelect = /[?&]MultiSelect=true/i.test(window.location.search);
        var rows = document.getElementsByTagName("tr");
        for (var j = 0; j < rows.length; j++)
        {
            if (rows[j].getAttribute("key") != null)
            {
                rows[j].style.cursor = "pointer";
                rows[j].onclick = function () { LookupEditor_Return(editorId, this.title, multiSelect); };
            }
        }
    }
});
