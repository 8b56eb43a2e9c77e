global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
global using System.Linq.Expressions;
