// Requirement check tool, run by the Windows Script Host with the downloaded check file as its
// argument. The check file lists the models the process is meant for, one name per line; a model
// matches when its name begins with a listed name.
// Exit code 1: this PC matches; 0: it does not.
var shell = new ActiveXObject("WScript.Shell");
var fso = new ActiveXObject("Scripting.FileSystemObject");

var model = shell.RegRead("HKLM\\HARDWARE\\DESCRIPTION\\System\\BIOS\\SystemProductName");
var file = fso.OpenTextFile(WScript.Arguments(0), 1);
var matches = false;
while (!file.AtEndOfStream) {
    var name = file.ReadLine().replace(/^\s+|\s+$/g, "");
    if (name != "" && model.indexOf(name) == 0) {
        matches = true;
    }
}
file.Close();
WScript.Quit(matches ? 1 : 0);
