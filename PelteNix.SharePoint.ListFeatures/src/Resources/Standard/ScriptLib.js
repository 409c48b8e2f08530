// Actions and Settings menu entries of the active list features: each goes into the menu's template (the
// FeatureMenuTemplate's element) as an ie:menuitem, from which the page's own script builds the menu when it opens.
function addStandardItem(menuItemHtml, templateId) {
    document.getElementById(templateId).insertAdjacentHTML("beforeend", menuItemHtml);
}

function addStandardSeparator(templateId) {
    document.getElementById(templateId).insertAdjacentHTML("beforeend", "<ie:menuseparator></ie:menuseparator>");
}
