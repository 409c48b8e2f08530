// Item menu (ECB) entries of the active list features. addEcbItem keeps each entry under the client ID of the
// list view's toolbar until an item's menu is opened (see ScriptOverride.js).
// item: [ title (HTML), image URL, URL, permission mask high, permission mask low, registration type, registration id, sequence ]
var lfEcbItems = lfEcbItems || {};

function addEcbItem(item, toolbarId) {
    if (!lfEcbItems[toolbarId]) lfEcbItems[toolbarId] = [];
    lfEcbItems[toolbarId].push(item);
}
