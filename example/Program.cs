using System;
using System.Data;
using System.IO;
using KNmMcticBD;

namespace Example
{
    /// <summary>
    /// Hace la parte del cliente Delphi: conecta KNmMctic a un AppServer, ingresa y lo usa
    /// </summary>
    class Program
    {
        /// <summary>
        /// Uso: Example.exe direccion cedula clave [sql ...]
        /// </summary>
        /// <param name="args">Dirección del appserver, cédula, clave y sentencias SQL</param>
        /// <returns>0, o 1 si no pudo ingresar</returns>
        static int Main(string[] args)
        {
            KNmMctic servidor = new KNmMctic();
            // An empty second part means args[0] is already the full net.tcp address. The tests
            // also pass a base address with "AppServer" as the relative part.
            servidor.Set_Appserver(args[0], "");
            object salida;
            string error;
            // At least three arguments are required, or this throws IndexOutOfRangeException. A
            // return of 1 means the login failed, and error holds the server's message.
            if (servidor.ProgramLogin(new object[] { args[1], args[2] }, out salida, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());

            // Each argument from index 3 on is run as one statement with no parameters. One
            // failing statement prints its error and does not stop the rest.
            for (int i = 3; i < args.Length; i++)
            {
                if (servidor.EjecutarSQL(new object[] { args[i] }, out salida, out error) == 1)
                    Console.WriteLine(error);
                else
                    foreach (object fila in (object[])salida)
                        Console.WriteLine(fila is object[] ? String.Join("\t", (object[])fila) : fila);
            }

            // The AS_* members are called through the interface that KNmMctic implements.
            Midas.IAppServer appServer = servidor;
            DataTable proveedores = new DataTable();
            proveedores.ReadXml(new StringReader((string)appServer.AS_GetProviderNames()));
            foreach (DataRow proveedor in proveedores.Rows)
            {
                int registros;
                object parametros = DBNull.Value, owner = null;
                // A count of -1 asks for every row. A count of 2 gave two rows in the tests.
                appServer.AS_GetRecords((string)proveedor[0], -1, out registros, 0, "", ref parametros, ref owner);
                Console.WriteLine(proveedor[0] + "\t" + registros);
            }

            servidor.Dispose();
            return 0;
        }
    }
}
