// Puts the entries kept by addEcbItem into an item's menu, after the entries the page's own script adds.
// ctx is the item's menu context: toolbarId, listId, itemId, itemUrl, siteUrl, contentTypeId, listTemplate, progId,
// permMaskH and permMaskL (the user's permissions on the item, two 32-bit halves).
var lfBaseAddListMenuItems = AddListMenuItems;

AddListMenuItems = function (m, ctx) {
    lfBaseAddListMenuItems(m, ctx);
    var items = lfEcbItems[ctx.toolbarId] || [];
    for (var i = 0; i < items.length; i++) {
        var item = items[i];
        if (!lfHasRights(ctx.permMaskH, item[3]) || !lfHasRights(ctx.permMaskL, item[4]) || !lfIsRegisteredFor(ctx, item[5], item[6])) continue;
        var url = item[2].replace(/\{ItemId\}/g, ctx.itemId).replace(/\{ListId\}/g, ctx.listId).replace(/\{ItemUrl\}/g, ctx.itemUrl)
            .replace(/\{SiteUrl\}/g, ctx.siteUrl).replace(/\{Source\}/g, encodeURIComponent(window.location.href));
        CAMOpt(m, item[0], "window.location.href = '" + url.replace(/\\/g, "\\\\").replace(/'/g, "\\'") + "';", item[1]);
    }
};

// True when every bit of the required half-mask is in the user's.
function lfHasRights(userMask, requiredMask) {
    var required = parseInt(requiredMask, 16) >>> 0;
    return ((parseInt(userMask, 16) & required) >>> 0) == required;
}

function lfIsRegisteredFor(ctx, type, id) {
    if (type == "ContentType") return ctx.contentTypeId.indexOf(id) == 0;
    if (type == "List") return ctx.listTemplate == id;
    if (type == "FileType") return ctx.itemUrl.toLowerCase().slice(-id.length - 1) == "." + id.toLowerCase();
    if (type == "ProgId") return ctx.progId == id;
    return true;
}
