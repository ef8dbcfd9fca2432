/*
 * Keeps one shared serial port for the whole program. openPort closes any previous port,
 * configures a new one and opens it, and closePort closes it and clears the field; both store the
 * last error text in exceptionMessage.
 */
using System;
using System.IO.Ports;
using UnityEngine;

public static class SerialPortCTRL {
	public static SerialPort port;
	public const int DEFAULT_BAUDRATE = 57600;
	
	public static string exceptionMessage = String.Empty;

	/// <summary>
	/// With a 1 ms read timeout, a read that finds no data fails almost at once with a
	/// TimeoutException.
	/// </summary>
	private static void setupPort(string _portname)
	{
		// automation:serial port configuration
		port = new SerialPort(_portname)
		{
		    BaudRate = SerialPortCTRL.DEFAULT_BAUDRATE,
		    Parity = Parity.None, // the parity bits gets into data, be careful with it!
		    DataBits = 8,
		    StopBits = StopBits.One,
		    Handshake = Handshake.None,
		    DtrEnable = true,
		    RtsEnable = true,
		    Encoding = System.Text.Encoding.ASCII,
			ReadBufferSize = 65536,
			WriteBufferSize = 256,
			WriteTimeout = 200,
			ReadTimeout = 1,
			NewLine="\r"
		};
		// automation end
	}
	
	public static bool openPort(string _portname){
			if(port != null){
				port.Close();
				port = null;
			}
			
			setupPort(_portname);
			// Open com port
			try{
				port.Open();
							
				exceptionMessage = String.Empty;
				
				return true;
			} catch( Exception e ){
				exceptionMessage = e.Message;
				Debug.Log(exceptionMessage);
				return false;
			}
	}
	
	/// <summary>
	/// Closes the port.
	/// </summary>
	public static void closePort(){
		// If no port is open, the Close call throws and its message is stored; port ends up null
		// either way.
		try{
			port.Close();
		} catch(Exception e) {
			exceptionMessage = e.Message;			
		}
		port = null;
	}
}
