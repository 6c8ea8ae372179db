// Script of ManageUser.aspx. ClientIds maps server control ids to client ids.

// Confirm-then-postback: asks the question kept in the hidden field hfQuestion and, when
// confirmed, sets the hidden field hfDo to "true" so that the postback does the work.
function ConfirmAndSet(hfQuestion, hfDo) {
	if (!confirm(document.getElementById(ClientIds[hfQuestion]).value))
		return false;
	document.getElementById(ClientIds[hfDo]).value = 'true';
	return true;
}

// Project assignment: PrepareMultipleSelection puts the selection into the session, the popup
// (WebForm4n.aspx) sets its tbToDo to "close" once the projects are chosen, GetMultipleSelectionResult
// hands them back as "selected#a; b" and AssignProjects stores them for the user; the page is then
// posted back with hfReloadProjects set.
function SelectProjects() {
	ManageUser.PrepareMultipleSelection('projects', function (res) {
		if (res.error) {
			alert(res.error.Message);
			return;
		}
		var popup = window.open('WebForm4n.aspx', 'multipleselection', 'width=360,height=480,scrollbars=yes,resizable=yes');
		var timer = window.setInterval(function () {
			var todo = null;
			try {
				if (popup.closed) {
					window.clearInterval(timer);
					return;
				}
				todo = popup.document.getElementById('tbToDo');
			}
			catch (e) {
				return;
			}
			if (todo && todo.value == 'close') {
				window.clearInterval(timer);
				popup.close();
				var result = ManageUser.GetMultipleSelectionResult('projects');
				var assigned = result.error ? result : ManageUser.AssignProjects(document.getElementById(ClientIds['hfUserId']).value, result.value);
				if (assigned.error || assigned.value == 'error') {
					alert(document.getElementById(ClientIds['hfProjectError']).value);
					return;
				}
				document.getElementById(ClientIds['hfReloadProjects']).value = 'true';
				document.forms[0].submit();
			}
		}, 300);
	});
}
