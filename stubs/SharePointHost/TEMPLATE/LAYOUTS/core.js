// Stand-in for SharePoint's client script (core.js): the functions the project's pages call.

// Opens url as a dialog window; when the dialog calls doCancel, callback gets its window.returnValue.
function commonShowModalDialog(url, features, callback, args) {
    var width = /dialogWidth:(\d+)/.exec(features), height = /dialogHeight:(\d+)/.exec(features);
    window.dialogCallback = callback;
    window.open(url, "_blank", "width=" + (width ? width[1] : 500) + ",height=" + (height ? height[1] : 400) + ",resizable=yes");
}

// A page opened in the window itself keeps the page it came from, which its own postbacks do not change.
if (document.referrer && new URL(document.referrer).pathname != location.pathname) sessionStorage.setItem("cameFrom " + location.pathname, document.referrer);

// Closes the dialog, handing its returnValue to the opener's callback; a page that is no dialog goes back to the page it came from.
function doCancel() {
    if (window.opener) {
        if (window.opener.dialogCallback) window.opener.dialogCallback(window.returnValue);
        window.close();
    } else if (sessionStorage.getItem("cameFrom " + location.pathname)) {
        window.location.href = sessionStorage.getItem("cameFrom " + location.pathname);
    } else {
        history.back();
    }
}

// Menus: a box of entries shown under the link that opened it, until an entry is chosen or another menu opens.
function CreateMenu() {
    var m = document.createElement("div");
    m.className = "ms-menu";
    return m;
}

// Adds an entry to menu m: its text (HTML), the script run when it is chosen and an optional icon.
function CAMOpt(m, text, action, image) {
    var entry = document.createElement("a");
    entry.href = "#";
    entry.className = "ms-menuitem";
    entry.innerHTML = (image ? "<img src=\"" + image + "\" alt=\"\" /> " : "") + text;
    entry.onclick = function () { CloseMenu(); new Function(action)(); return false; };
    m.appendChild(entry);
    return entry;
}

function ShowMenu(m, link) {
    CloseMenu();
    var box = link.getBoundingClientRect();
    m.style.left = (box.left + window.pageXOffset) + "px";
    m.style.top = (box.bottom + window.pageYOffset) + "px";
    document.body.appendChild(m);
    window.openMenu = m;
}

function CloseMenu() {
    if (window.openMenu) document.body.removeChild(window.openMenu);
    window.openMenu = null;
}

// An item's menu; the list page gives the item's context in the data- attributes of its menu link.
function OpenItemMenu(link) {
    var m = CreateMenu();
    AddListMenuItems(m, link.dataset);
    ShowMenu(m, link);
    return false;
}

// The stock entries of an item's menu.
function AddListMenuItems(m, ctx) {
    CAMOpt(m, "View Item", "window.location.href = '" + ctx.displayFormUrl + "';");
    CAMOpt(m, "Edit Item", "window.location.href = '" + ctx.editFormUrl + "';");
}

// An Actions or Settings menu, built from the ie:menuitem and ie:menuseparator elements of its template.
function OpenMenu(templateId, link) {
    var m = CreateMenu(), parts = document.getElementById(templateId).children;
    for (var i = 0; i < parts.length; i++) {
        if (parts[i].tagName.toLowerCase() == "ie:menuseparator") {
            m.appendChild(document.createElement("hr"));
            continue;
        }
        var text = parts[i].getAttribute("text").replace(/&/g, "&amp;").replace(/</g, "&lt;");
        CAMOpt(m, text, parts[i].getAttribute("onMenuClick"), parts[i].getAttribute("iconSrc")).title = parts[i].getAttribute("description") || "";
    }
    ShowMenu(m, link);
    return false;
}
