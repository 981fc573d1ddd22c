// Stands in for Microsoft.Office.Interop.Excel: the COM base class of its objects. Being [ComImport], it
// makes Mono create each object through ole32's CoCreateInstance, so Marshal.ReleaseComObject works on them.
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.assembly Microsoft.Office.Interop.Excel.ComObject { }
.module Microsoft.Office.Interop.Excel.ComObject.dll

.class public auto ansi import beforefieldinit Microsoft.Office.Interop.Excel.ComObject extends [mscorlib]System.Object
{
  // [Guid("00024500-0000-0000-C000-000000000046")], the CLSID of Excel.Application
  .custom instance void [mscorlib]System.Runtime.InteropServices.GuidAttribute::.ctor(string) = ( 01 00 24 30 30 30 32 34 35 30 30 2D 30 30 30 30 2D 30 30 30 30 2D 43 30 30 30 2D 30 30 30 30 30 30 30 30 30 30 34 36 00 00 )
  .method public hidebysig specialname rtspecialname instance void .ctor() cil managed
  {
    ldarg.0
    call instance void [mscorlib]System.Object::.ctor()
    ret
  }
}
