// Script of the key pages (AddKey, CreateSerialnumber, CreateAdditionalKey): refills a list from
// an AjaxPro answer of LPWebFrontend.DetermineModules, "<value>=<text>;<value>=<text>...".

// Fills the list ddl (server id) with the items; the row tr (server id, may be null) is hidden
// when there is only one to choose.
function FillList(items, ddl, tr) {
	var list = document.getElementById(ClientIds[ddl]);
	if (!list)
		return;
	list.options.length = 0;
	var entries = items == '' ? [] : items.split(';');
	for (var i = 0; i < entries.length; i++) {
		var j = entries[i].indexOf('=');
		list.options[list.options.length] = new Option(entries[i].substring(j + 1), entries[i].substring(0, j));
	}
	if (tr && ClientIds[tr])
		document.getElementById(ClientIds[tr]).style.display = entries.length == 1 ? 'none' : '';
}

// Shows or hides the row with the server id tr.
function ShowRow(tr, show) {
	if (ClientIds[tr])
		document.getElementById(ClientIds[tr]).style.display = show ? '' : 'none';
}
