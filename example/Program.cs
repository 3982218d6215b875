/*
 * Runs a trial check for the application named in the first argument with the trial length in days
 * from the second, printing days left or returning 1.
 */
using System;
using CTrailPermission;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            CheckTrialPermission check = new CheckTrialPermission();
            check.strAPPLICATION = args[0];
            check.iTRIALDAYS = int.Parse(args[1]);
            if (!check.CheckTrialDate())
            {
                Console.WriteLine("The trial is over.");
                return 1;
            }
            Console.WriteLine(check.iLEFTDAYS + " days left");
            return 0;
        }
    }
}
