// COMPILE-TIME STAND-IN for goappusr.clsUser, the ERP's COM component that CGoApps creates by its
// CLSID to read the ERP's systems and companies. Mono has no COM (creating a type by its CLSID
// aborts the process), so the component cannot be created here; this type only lets the editor
// compile, with the members CGoApps calls, and each of them says that the component is not available.
using System;

namespace goappusr
{
    public class clsUser
    {
        public string CALLINGPRODUCT { get; set; }

        public void SetOperaPath(ref object operaPath) => throw NotAvailable();
        public object strCompanyName(ref object companyCode) => throw NotAvailable();
        public object NumberOfSystems() => throw NotAvailable();
        public object GetSystemName(ref object systemNumber) => throw NotAvailable();
        public void SetSystem(ref object systemNumber) => throw NotAvailable();

        static Exception NotAvailable() => new NotSupportedException("The ERP component goappusr is not available on this machine.");
    }
}
