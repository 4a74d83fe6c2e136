// Does the desktop client's part, without COM: Example.exe HOST PORT USER
namespace Example
{
    using System;
    using KFdSoproBD;

    static class Program
    {
        static void Main(string[] args)
        {
            // The address must be set before ProgramLogin and the other calls. The login sends the
            // third argument as the only element of its input array.
            KFdSopro sopro = new KFdSopro();
            sopro.Set_Appserver(args[0], args[1]);

            object loginOut;
            string error;
            int codigo = sopro.ProgramLogin(new object[] { args[2] }, out loginOut, out error);
            // The cast assumes the login output is an object array, whose elements are printed
            // comma-separated.
            Console.WriteLine("ProgramLogin: " + codigo + " " + string.Join(",", (object[])loginOut) + " " + error);

            Console.WriteLine("BuscarFechaServidor: " + sopro.BuscarFechaServidor());

            int recsOut;
            object parametros = "1001";
            object ownerData = "ejemplo";
            // parametros and ownerData go by ref, so what is printed afterwards is whatever the
            // call left in them.
            object registros = sopro.AS_GetRecords("Clientes", 10, out recsOut, 0, "SELECT * FROM CLIENTES WHERE ID = :ID", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + registros + " RecsOut=" + recsOut + " OwnerData=" + ownerData);

            object sqlOut;
            codigo = sopro.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM CLIENTES" }, out sqlOut, out error);
            Console.WriteLine("EjecutarSQL: " + codigo + " " + string.Join(",", (object[])sqlOut) + " " + error);

            sopro.Dispose();
        }
    }
}
