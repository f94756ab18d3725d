// System.AppContext and Commons.AppContext share a name; the project means its own.
global using AppContext = Commons.AppContext;
