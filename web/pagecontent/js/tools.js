// Script of Tools.aspx: the info box beside each tool (Tools.XML4Link writes it as an XML file)
// and the removal of the log file copy once it has been downloaded.

var toolInfoKeys = {
	'UserSettings.aspx': 'UserSettings',
	'AddActivationRequest.aspx': 'ManuallyRequests',
	'AddKey.aspx': 'ManuallyActivation',
	'Import.aspx': 'Import',
	'ManageUsers.aspx': 'ManageUsers',
	'RestartService.aspx': 'RestartService',
	'Tools.aspx?action=logfile': 'Logfile'
};

function ShowToolInfo(link, key) {
	Tools.XML4Link(key, function (res) {
		if (res.error || !res.value)
			return;
		var xhr = new XMLHttpRequest();
		xhr.open('GET', res.value + '?' + new Date().getTime(), true);
		xhr.onreadystatechange = function () {
			if (xhr.readyState != 4 || xhr.status != 200 || !xhr.responseXML)
				return;
			var box = document.getElementById('InfoBoxPlaceholder');
			var info = xhr.responseXML.getElementsByTagName('InfoBox')[0];
			box.innerHTML = new XMLSerializer().serializeToString(info.getElementsByTagName('table')[0]);
			var rect = link.getBoundingClientRect();
			box.style.left = (rect.right + window.pageXOffset + 16) + 'px';
			box.style.top = (rect.top + window.pageYOffset) + 'px';
			box.style.display = 'block';
		};
		xhr.send(null);
	});
}

function CloseToolInfo() {
	document.getElementById('InfoBoxPlaceholder').style.display = 'none';
}

// Posts hfAction=cleanup back into a hidden frame: the page removes the log file copy.
function CleanupAfterDownload() {
	var form = document.forms[0];
	var hfAction = document.getElementById(ClientIds['hfAction']);
	hfAction.value = 'cleanup';
	var target = form.target;
	form.target = 'ifCleanup';
	form.submit();
	form.target = target;
	hfAction.value = '';
}

window.addEventListener('load', function () {
	var links = document.getElementById(ClientIds['tblTools']).getElementsByTagName('a');
	for (var i = 0; i < links.length; i++) {
		var href = links[i].getAttribute('href');
		var key = toolInfoKeys[href.split('?')[0]] || toolInfoKeys[href];
		if (key) {
			(function (link, key) {
				link.onmouseover = function () { ShowToolInfo(link, key); };
				link.onmouseout = CloseToolInfo;
			})(links[i], key);
		}
		if (href == 'Tools.aspx?action=logfile')
			links[i].onclick = function () { window.setTimeout(CleanupAfterDownload, 10000); };
	}
});
