// Does the legacy caller's part, since there is no COM here:
// dotnet run --project example -- HOST PORT USER PASSWORD PROVIDER
using System;
using System.Runtime.InteropServices;
using KNmAsfheBD;

class Program
{
    static void Main(string[] args)
    {
        // The using block disposes the client when it ends, whether the calls inside finish or
        // throw.
        using (KNmAsfhe server = new KNmAsfhe())
        {
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string txtError;
            // The return code is only printed, and the run goes on either way: 0 means the login
            // succeeded, and 1 comes with an error text in txtError.
            int rc = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError);
            Console.WriteLine("ProgramLogin: " + rc + " " + Texto(dataOut) + " " + txtError);
            try
            {
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());

                int recsOut;
                // Declared as object, not object[], because it is passed by ref and the call may
                // put a value of another type back into it.
                object parametros = new object[] { 1, "dos" };
                object ownerData = null;
                object records = server.AS_GetRecords(args[4], -1, out recsOut, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + Texto(records));

                rc = server.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 1" }, out dataOut, out txtError);
                Console.WriteLine("EjecutarSQL: " + rc + " " + Texto(dataOut) + " " + txtError);
            }
            catch (COMException e)
            {
                // Only COMException is caught, the type in which server errors and lost
                // connections reach the caller.
                Console.WriteLine("COMException: " + e.Message);
            }
        }
    }

    static string Texto(object valor)
    {
        // An array prints as its items in braces, so { 1, "dos" } gives "{1, dos}"; any other
        // value goes through Convert.ToString, which gives "" for null.
        return valor is object[] ? "{" + string.Join(", ", (object[])valor) + "}" : Convert.ToString(valor);
    }
}
