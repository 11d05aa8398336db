// Edit-item link beside a single-value lookup control (registered by EditLinkImpl): the link opens
// the edit form of the lookup item chosen in the drop-down or typed in the text box.

// The item id chosen in the control, 0 if none. The text box's "choices" attribute lists
// "text|id" pairs joined by "|"; a "|" inside a text is doubled.
function Lookup_SelectedId(ctrl)
{
    if (ctrl.tagName.toUpperCase() == "SELECT")
    {
        return parseInt(ctrl.value, 10) || 0;
    }
    var choices = ctrl.getAttribute("choices") || "";
    var parts = [];
    var part = "";
    for (var i = 0; i < choices.length; i++)
    {
        var ch = choices.charAt(i);
        if (ch == "|" && parts.length % 2 == 0 && choices.charAt(i + 1) == "|")
        {
            part += "|";
            i++;
        }
        else if (ch == "|")
        {
            parts.push(part);
            part = "";
        }
        else
        {
            part += ch;
        }
    }
    parts.push(part);
    for (var j = 0; j + 1 < parts.length; j += 2)
    {
        if (parts[j] == ctrl.value)
        {
            return parseInt(parts[j + 1], 10) || 0;
        }
    }
    return 0;
}

// Shows the link while an item is chosen.
function Lookup_UpdateEditLink(ctrl)
{
    if (ctrl.Lookup_EditLink)
    {
        ctrl.Lookup_EditLink.style.display = Lookup_SelectedId(ctrl) > 0 ? "" : "none";
    }
}

// Adds the link after the control; editUrl is the lookup list's edit form. The link opens in a new
// window when window.Lookup_OpenInDialog is set, else in this one. show false keeps it hidden
// until the choice changes.
function Lookup_RegisterItemEditMode(id, editUrl, show)
{
    var ctrl = document.getElementById(id);
    var link = document.createElement("a");
    link.href = "#";
    link.style.marginLeft = "4px";
    link.appendChild(document.createTextNode("Edit item"));
    link.onclick = function ()
    {
        var url = editUrl + (editUrl.indexOf("?") < 0 ? "?" : "&") + "ID=" + Lookup_SelectedId(ctrl)
            + "&Source=" + encodeURIComponent(window.location.href);
        if (window.Lookup_OpenInDialog)
        {
            window.open(url);
        }
        else
        {
            window.location.href = url;
        }
        return false;
    };
    ctrl.parentNode.insertBefore(link, ctrl.nextSibling);
    ctrl.Lookup_EditLink = link;
    if (ctrl.tagName.toUpperCase() != "SELECT")
    {
        ctrl.addEventListener("change", function () { Lookup_UpdateEditLink(ctrl); });
    }
    if (show)
    {
        Lookup_UpdateEditLink(ctrl);
    }
    else
    {
        link.style.display = "none";
    }
}
