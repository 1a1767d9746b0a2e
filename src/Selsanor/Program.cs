/*
 * Sends a single command to a power supply over a serial port: set a four-digit voltage, set a
 * four-digit current, or switch the output on or off. Main needs exactly two arguments, one naming
 * the COM port and one naming the action, and records what it finds in local flags as it scans
 * them. Only after the scan confirms that a port was given does it open the port. The matching
 * command block then writes a short byte frame and waits 100 ms. It reads and prints a three-byte
 * reply if exactly three bytes are waiting, and then closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Text; //this is necessary to convert byte[] back to string and print it

 //---------program header-----------//
namespace VoltageSET
{
    class Program
    {
        /// <summary>
        /// Every failure path prints a message and returns. Because Main is void, those returns
        /// don't set a nonzero exit code, so the console text is the only sign of an error.
        /// </summary>
        static void Main(string[] args)
        {
           
          //---------parse input---------//
            int COM_Num = 0; // COM number parameter
            // The parsed number is appended to this prefix, so -com6 gives COM6.
            string COM   = "COM"; // COM name
            // Holds the four characters after "-u". Only the argument's length is checked before
            // they are stored.
            string VALUE_V = "";  // the four digits of voltage
            string VALUE_A = "";  // the four digits of current
            bool    IS_OK;
            bool VALUE_V_EXISTS = false; //the input arguments includes a voltage value
            bool VALUE_A_EXISTS = false; //the input arguments includes a current value
            bool is_on = false;    //when output is on
            bool is_off = false;   //when output is off
            // Set only when a -com argument parses. It is tested after the loop so that both
            // arguments are scanned first.
            bool PROCEED = false; //is okay to proceed to actually communicate with device
            

            //----code begins----//
           if (args.Length == 1 && args[0].ToLower() == "help")
           {
               // Help is recognised only when it is the sole argument, in any letter case. It
               // prints usage and exits without touching a port.
               System.Console.WriteLine();
               System.Console.WriteLine();
               System.Console.WriteLine("Usage examples:");
               System.Console.WriteLine();
               System.Console.WriteLine();
               System.Console.WriteLine("Example 1. (To change the voltage or current, regardless whether output is on or off.)");
               System.Console.WriteLine();
               System.Console.WriteLine("Selsanor.exe -u0500 -com6  (To set the voltage to 05.00 V)") ;
               System.Console.WriteLine("Selsanor.exe -i0100 -com11 (To set the current to 0.100 A)");
               System.Console.WriteLine();
               System.Console.WriteLine("Note:");
               System.Console.WriteLine("\t1) only ONE can be changed at one time, i.e. \"Selsanor.exe -u0500 -i0100 -com5\" whould return an error.");
               System.Console.WriteLine("\t2) the number HAS TO BE A FOUR-DIGIT NUMBER, corresponding to the LED screen on the device.");
               System.Console.WriteLine("\t3) -com# must be specified every time, or it would be treated as -com0 by default, which never exists!!!");
               System.Console.WriteLine();
               System.Console.WriteLine();
               System.Console.WriteLine("Example 2. (To turn on the output)");
               System.Console.WriteLine();
               System.Console.WriteLine("Selsanor.exe -on -com3");
               System.Console.WriteLine();
               System.Console.WriteLine();
               System.Console.WriteLine("Example 3. (To turn off the output)");
               System.Console.WriteLine();
               System.Console.WriteLine("Selsanor.exe -off -com3");
               System.Console.WriteLine();
               System.Console.WriteLine();
               System.Console.WriteLine("Example 4. (help menu)");
               System.Console.WriteLine();
               System.Console.WriteLine("Selsanor.exe help");
               System.Console.WriteLine();
               System.Console.WriteLine();
               System.Console.WriteLine("To use it in Matlab, simply use the dos() command provided by Matlab.") ;
               System.Console.WriteLine();
               System.Console.WriteLine("Example. dos(\"Selsanor.exe -on -com3\"); turns the device output on.");
               System.Console.WriteLine();
               System.Console.WriteLine("Note:\tThe current directory in Matlab must contain Selsanor.exe file.");
               System.Console.WriteLine();
               System.Console.WriteLine();
               return;

           }




            // Any count other than two, including zero, goes to the else branch. The order of the
            // pair doesn't matter because each argument is tested against every pattern.
            if (args.Length == 2) // when the number of input arguments equals two
            {
                foreach (string arg in args)
                {
                    //--------detect on/off-------//
                    if(arg.ToLower() =="-on")
                    {
                        is_on = true;
                    }
                    if(arg.ToLower() =="-off")
                    {
                        is_off = true;
                    }
                    //--------detect COM number-------//
                    if (arg.StartsWith("-com"))
                    {
                        // Parses the text after the four-character prefix, so -com11 yields 11. A
                        // bare "-com" leaves an empty string, which TryParse rejects.
                        IS_OK = int.TryParse(arg.Substring(4, arg.Length - 4), out COM_Num);
                        if (!IS_OK)
                        {
                            System.Console.WriteLine("Invalid COM port value.");
                            return;
                        }
                        COM = COM + System.Convert.ToString(COM_Num);
                        PROCEED = true; //it's safe to communicate to device!
                    }

                    //-----detect voltage value-------//
                     if (arg.StartsWith("-u"))
                     {
                         // A length of 6 means the two-character prefix plus exactly four
                         // characters, one for each digit on the device screen.
                         if (arg.Length == 6)
                         {

                            VALUE_V = arg.Substring(2, arg.Length - 2);
                            VALUE_V_EXISTS = true;
                            // A value of 0500 is echoed as "05.00 V": two characters, a point,
                            // then two more. The message prints before the port is opened.
                            System.Console.WriteLine("Setting voltage to " + VALUE_V.Substring(0, 2) + "." + VALUE_V.Substring(2, 2) + " V");

                         }
                         else
                         {
                            System.Console.WriteLine("Invalid voltage value.");
                            return;
                         }
                         
                     }

                     //----detect current value---------//
                     if (arg.StartsWith("-i"))
                     {
                        // This is the same four-character rule as for voltage.
                        if (arg.Length == 6)
                        {
                            VALUE_A = arg.Substring(2, arg.Length - 2);
                            VALUE_A_EXISTS = true;
                            // A value of 0100 is echoed as "0.100 A": one character, a point, then
                            // three more.
                            System.Console.WriteLine("Setting current to " + VALUE_A.Substring(0,1) + "." + VALUE_A.Substring(1,3) + " A");
                        }
                        else
                        {
                            System.Console.WriteLine("Invalid current value.");
                            return;
                        }

                     }
                    
                }
                
            }
            else // when the number of input arguments doesn't equal two
            {
                // This is also reached for a lone argument other than help.
                System.Console.WriteLine("Invalid input argument(s). Use '[filename].exe help' for some quick notes.");
                System.Console.WriteLine("Note: [filename] should be replaced with the file name (example. Selsanor)");
                return;
            }

            //----this statement is not in the previous for loop because the previous for loop doesn't quit after the first COM# argument is encountered----//
            if (!PROCEED)
            {
                // Without a -com argument no port is opened, even if an action flag was set during
                // the scan.
                System.Console.WriteLine("Please specify the COM#. If you don't know how, use '[filename].exe help' for some quick notes.");
                return;
            }

            //---------Open serial port---------//
            SerialPort port;
            
            try
            {
                // The line settings are fixed at 9600 baud, no parity, 8 data bits and one stop
                // bit. Construction and Open are wrapped separately so that their failures print
                // different messages.
                port = new SerialPort(COM, 9600, Parity.None, 8, StopBits.One);
            }
            catch(Exception)
            {
                System.Console.WriteLine("Likely a bad COM port or wrong COM number!");
                return;
            }
            
            try
            {
                 // Open throws when the named port doesn't exist or can't be opened, and the
                 // program then exits.
                 port.Open();
            }
            catch(Exception)
            {
                 System.Console.WriteLine("Port cannot open. Likely a bad COM port or wrong COM number!");
                 return;
            }

            //---------command 'si': Write to Current---------//
            if(VALUE_A_EXISTS)
            {
                // The frame is seven bytes: two fixed command bytes, four slots filled from the
                // value, and a fixed final byte.
                byte[] uc_ArrEx1 = {115, 105, 0, 0, 0, 0, 10};
                // Convert.ToByte(char) yields the character's code, so digits go out as text. For
                // example, '5' is sent as 53, not as 5.
                uc_ArrEx1[2] = System.Convert.ToByte(VALUE_A[0]);
                uc_ArrEx1[3] = System.Convert.ToByte(VALUE_A[1]);
                uc_ArrEx1[4] = System.Convert.ToByte(VALUE_A[2]);
                uc_ArrEx1[5] = System.Convert.ToByte(VALUE_A[3]);
		        port.Write(uc_ArrEx1,0,uc_ArrEx1.Length);
		        // This fixed pause gives the device time to answer before BytesToRead is checked.
		        // There is no retry or read timeout.
		        Thread.Sleep(100); //(number of ms)
		        // Only exactly three waiting bytes count as a reply. Fewer, including a reply
		        // still in transit after 100 ms, or more both print the failure message.
		        if(port.BytesToRead == 3)
		        {
			        byte[] bytes = new byte[3];
                    port.Read(bytes, 0, bytes.Length);
                    // The three reply bytes are decoded as UTF-8 and printed unchanged.
                    System.Console.WriteLine("Power supply returned " +  Encoding.UTF8.GetString(bytes));
                }
                else
                {
			            System.Console.WriteLine("Power supply didn't return ok");
                }
                // Each block closes the port itself. With two arguments where one is -com, at most
                // one of the four flags can be set, so only one block runs and the port is closed
                // once.
                port.Close();
             }
            
            //---------command 'su': Write Voltage---------//
            if(VALUE_V_EXISTS)
            {
                // This uses the same frame layout, pause and reply check as the current command,
                // with only the second byte differing.
                byte[] uc_ArrEx1 = {115, 117, 0, 0, 0, 0, 10};
                uc_ArrEx1[2] = System.Convert.ToByte(VALUE_V[0]);
                uc_ArrEx1[3] = System.Convert.ToByte(VALUE_V[1]);
                uc_ArrEx1[4] = System.Convert.ToByte(VALUE_V[2]);
                uc_ArrEx1[5] = System.Convert.ToByte(VALUE_V[3]);
		        port.Write(uc_ArrEx1,0,uc_ArrEx1.Length);
		        Thread.Sleep(100);
		        if( port.BytesToRead == 3)
		        {
			        byte[] bytes = new byte[3];
                    port.Read(bytes, 0, bytes.Length);
                    System.Console.WriteLine("Power supply returned " +  Encoding.UTF8.GetString(bytes) );
			       
		        }
		        else{
			          System.Console.WriteLine("Power supply didn't return ok");
		        }
              port.Close();
            }

            //--------command 'o1': Enable Output-------//
            if(is_on)
            {
                // The frame is three bytes: two command bytes and the same final byte as the set
                // commands, with no value carried.
                byte[] uc_ArrEx1 = {111, 49, 10};
		        port.Write(uc_ArrEx1,0,uc_ArrEx1.Length);
		        Thread.Sleep(100);
			   if( port.BytesToRead == 3)
		        {
			        byte[] bytes = new byte[3];
                    port.Read(bytes, 0, bytes.Length);
                    System.Console.WriteLine("Power supply returned " +  Encoding.UTF8.GetString(bytes) );
			       
		        }
		        else{
			          System.Console.WriteLine("Power supply didn't return ok");
		        }
            
             port.Close();
            }
            
            //--------command 'o0': Disable Output-------//
            if(is_off)
            {
                // This frame differs from the enable frame only in its second byte.
                byte[] uc_ArrEx1 = {111, 48, 10};
		        port.Write(uc_ArrEx1,0,uc_ArrEx1.Length);
		        Thread.Sleep(100);
			   if( port.BytesToRead == 3)
		        {
			        byte[] bytes = new byte[3];
                    port.Read(bytes, 0, bytes.Length);
                    System.Console.WriteLine("Power supply returned " +  Encoding.UTF8.GetString(bytes) );
			       
		        }
		        else{
			          System.Console.WriteLine("Power supply didn't return ok");
		        }
             port.Close();
            }

            // This is also reached when the non-COM argument matched no action, in which case the
            // port was opened but nothing was sent.
            return;

      }
    }
}
