// Form toolbar buttons of the active list features: addFormItem puts a button's HTML into the form's toolbar
// before its child at index, addFormSeparator a separator.
function addFormItem(buttonHtml, toolbarId, index) {
    lfInsertIntoToolbar(toolbarId, index, "ms-toolbar", buttonHtml);
}

function addFormSeparator(toolbarId, index) {
    lfInsertIntoToolbar(toolbarId, index, "ms-separator", "|");
}

function lfInsertIntoToolbar(toolbarId, index, className, html) {
    var toolbar = document.getElementById(toolbarId), part = document.createElement("span");
    part.className = className;
    part.innerHTML = html;
    toolbar.insertBefore(part, toolbar.children[index] || null);
}
