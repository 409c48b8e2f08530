// Stand-in for SharePoint's client script (core.js): the functions the project's pages call.

// Opens url as a dialog window; when the dialog calls doCancel, callback gets its window.returnValue.
function commonShowModalDialog(url, features, callback, args) {
    var width = /dialogWidth:(\d+)/.exec(features), height = /dialogHeight:(\d+)/.exec(features);
    window.dialogCallback = callback;
    window.open(url, "_blank", "width=" + (width ? width[1] : 500) + ",height=" + (height ? height[1] : 400) + ",resizable=yes");
}

// Closes the dialog, handing its returnValue to the opener's callback; a page that is no dialog goes back.
function doCancel() {
    if (window.opener) {
        if (window.opener.dialogCallback) window.opener.dialogCallback(window.returnValue);
        window.close();
    } else {
        history.back();
    }
}
