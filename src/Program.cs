/*
 * Holds the program's Main entry point, which runs an empty try block and returns.
 */
using System;
using HouseClient.WebInfoExtracter;
using Openlab.Utils.Html;
using HouseClient.WebInfoExtracter.Website;

namespace HouseClient.WebInfoImport
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }
    }
}
