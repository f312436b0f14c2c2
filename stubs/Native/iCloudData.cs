// Plain stand-in for the native iCloud plug-in's data type (not the real one): empty.
public class iCloudData { }
