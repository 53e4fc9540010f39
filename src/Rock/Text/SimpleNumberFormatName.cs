// The number format stands in System.Text; a script uses it without importing that namespace.
global using SimpleNumberFormat = System.Text.SimpleNumberFormat;
