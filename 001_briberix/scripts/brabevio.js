// Functions the pages' and controls' attributes call.
function form1() {
	return document.forms['Form1'];
}

// A spreadsheet chosen in Select1: show its name.
function showSSDescription(select) {
	var d = document.getElementById('ssDescription');
	if (d) d.innerHTML = select.options[select.selectedIndex].text;
}

// Shows or hides the reports of a tree folder (span m<n>a under span m<n>).
function ExpandTree(node) {
	var sub = document.getElementById(node.id + 'a');
	if (!sub) return;
	var show = sub.style.visibility == 'hidden';
	sub.style.visibility = show ? 'visible' : 'hidden';
	sub.style.position = show ? 'static' : 'absolute';
}

// Account level ("start,length") or report year: fills the hidden parameter fields.
function setAcctValues(select) {
	var f = form1();
	if (select.value.indexOf(',') >= 0) {
		var parts = select.value.split(',');
		f.AccountStart.value = parts[0];
		f.AccountLength.value = parts[1];
	} else {
		f.DateStart.value = '1/01/' + select.value;
		f.DateEnd.value = '12/31/' + select.value;
	}
}

function updateRateCode(select) {
	form1().RateCode.value = select.value;
}

function updateRateGroup(select) {
	form1().RateGroup.value = select.value;
}

function AccountCodeStartFn(select) {
	form1().AccountCodeStart.value = select.value;
}

function AccountEnd(select) {
	form1().AccountCodeEnd.value = select.value;
}

// A condition chosen for a field: show the operator and value inputs of that field.
function showCondition(field, select) {
	document.getElementById(field + '_cond').style.display = select.value == 'Condition' ? 'inline' : 'none';
}

function openCalendar(field) {
	window.open('cal.aspx?formName=' + field, 'cal', 'width=260,height=230');
}
