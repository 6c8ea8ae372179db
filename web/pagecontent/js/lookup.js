// The lookup popup (lookup.aspx), shared by the pages whose class has the AjaxPro methods
// PrepareLookup(field) and GetLookupResult(field): PrepareLookup puts the lookup into the session,
// the popup shows it and sets its txtStatus to "done" once an entry is picked or entered, then
// GetLookupResult hands the result back.

// proxy: the page's AjaxPro class (e.g. ManageCustomer); field: "customer" or "key";
// done(result) runs with the result when one was picked.
function OpenLookup(proxy, field, done) {
	proxy.PrepareLookup(field, function (res) {
		if (res.error) {
			alert(res.error.Message);
			return;
		}
		var popup = window.open('lookup.aspx', 'lookup', 'width=720,height=520,scrollbars=yes,resizable=yes');
		var timer = window.setInterval(function () {
			var status = null;
			try {
				if (popup.closed) {
					window.clearInterval(timer);
					return;
				}
				status = popup.document.getElementById('txtStatus');
			}
			catch (e) {
				return;
			}
			if (status && status.value == 'done') {
				window.clearInterval(timer);
				popup.close();
				proxy.GetLookupResult(field, function (result) {
					if (!result.error && result.value)
						done(result.value);
				});
			}
		}, 300);
	});
}

// Customer lookup: the result "id#company name" goes into the hidden field hfId (id) and the text
// box tbName (name, may be null); postBack posts the page back afterwards.
function LookupCustomer(proxy, hfId, tbName, postBack) {
	OpenLookup(proxy, 'customer', function (value) {
		var i = value.indexOf('#');
		document.getElementById(ClientIds[hfId]).value = value.substring(0, i);
		if (tbName)
			document.getElementById(ClientIds[tbName]).value = value.substring(i + 1);
		if (postBack)
			document.forms[0].submit();
	});
}

// Key lookup: the entry key picked goes into the hidden field hfKey and the page is posted back.
function LookupKey(proxy, hfKey) {
	OpenLookup(proxy, 'key', function (value) {
		document.getElementById(ClientIds[hfKey]).value = value;
		document.forms[0].submit();
	});
}

// Clears a customer chosen through the lookup.
function ClearCustomer(hfId, tbName) {
	document.getElementById(ClientIds[hfId]).value = '';
	if (tbName)
		document.getElementById(ClientIds[tbName]).value = '';
}

// Asks the question in hfQuestion; when confirmed sets hfDo to "true" for the postback that follows.
function ConfirmAndFlag(hfQuestion, hfDo) {
	if (!confirm(document.getElementById(ClientIds[hfQuestion]).value))
		return false;
	document.getElementById(ClientIds[hfDo]).value = 'true';
	return true;
}
