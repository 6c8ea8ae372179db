// Script of the master page (AS3.master). ClientIds maps server control ids to client ids
// (LPWebFrontend.PrepareJSWithClientIds).

// Folds the sidebar in or out and keeps the choice in the session for the next page.
function ToggleSidebar() {
	var sb = document.getElementById(ClientIds['sb']);
	var mp = document.getElementById(ClientIds['mp']);
	var bar = document.getElementById(ClientIds['ResizeBarImgCell']);
	var menu = document.getElementById(ClientIds['sidebarmenu']);
	var show = sb.className == 'menuhidden';
	sb.className = show ? 'menu' : 'menuhidden';
	sb.style.width = show ? '15%' : '0px';
	mp.style.width = show ? '83%' : '98%';
	bar.className = show ? 'ResizeBarImgReduce' : 'ResizeBarImgEnlarge';
	if (menu)
		menu.style.display = show ? '' : 'none';
	LPWASInterface.LPWASAjaxHandler.ShowSidebar(show, function (res) { });
}
