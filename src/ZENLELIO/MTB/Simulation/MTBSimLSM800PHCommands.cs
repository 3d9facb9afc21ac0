/*
 * Simulates replies to CAN29 descriptor reads and to a per-axis status query of command class 24,
 * using constant values. Each reply is sent through the MTBSimBaseCan29 given to the constructor.
 * ProcessCommand handles two requests: CmdNr 21 sub 4 and CmdNr 86 sub 2. Both branches answer
 * every request that reaches them, including unknown descriptors or axes, and return true. Any
 * other request returns false without sending. Nothing is stored between calls.
 */
using System;
using System.Text;
using log4net;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>
	/// Every hook except ProcessCommand has an empty body, so none of them affects the replies.
	/// </summary>
	public class MTBSimLSM800PHCommands : IMTBSimCan29Component
	{
		/// <summary>
		/// Carries every reply. It is assigned once in the constructor and never replaced.
		/// </summary>
		private MTBSimBaseCan29 m_CSBase;

		#region interface IMTBSimCAN29Component

		/// <summary>
		/// Lock changes are ignored because no reply depends on state.
		/// </summary>
		public virtual void LocksChanged(object locks)
		{
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// XML configuration is ignored; all values are fixed in ProcessCommand.
		/// </summary>
		public virtual void InitFromXML(System.Xml.XmlNode node)
		{
		}

		/// <summary>
		/// Nothing to start; replies are available from the first call.
		/// </summary>
		public virtual void StartSimulation()
		{
		}

		/// <summary>
		/// Both branches require CmdClass 24, and DestAddr and SourceAddr are never read. Each
		/// handled request makes exactly one Can29Answer call, with 8 as the first argument and the
		/// request's CmdNr, cmdSubNr and procID.
		/// </summary>
		public virtual bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
		{
			// First data byte. Only the CmdNr 86 branch uses it as the axis, and it is 0 when no
			// data arrives.
			byte axis = 0;
			if (dataBytes != null)
			{
				axis = dataBytes[0];
			}

			// Never changed in this method, so every reply here reports 0, including replies for
			// unknown axes and unknown descriptors.
			short errorCode = 0;

			if (CmdNr == 21)
			{
				if (cmdSubNr == 4 && CmdClass == 24)
				{
					// Bytes 0-1 hold the descriptor id and byte 2 holds the index.
					var descriptorId = MTBTool.ConvertCan29UShort(dataBytes, 0);
					var descriptorIndex = dataBytes[2];
					byte[] bAnswer = null;
					// The id 1 table answers the same indices as the one in
					// MTBSimLSM800MainCommands (1-9, 16-20, 32-39, 48-51, 64-75) and differs only
					// at indices 1, 4 and 8. Leading bytes pair with value types the same way: 1
					// with ASCII bytes, 3 with a byte, 5 with a ushort, 7 with a uint.
					if (descriptorId == 1)
					{
						if (descriptorIndex == 1)
						{
							bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("LSM 800-Pinhole"));
						}
						else
						{
							if (descriptorIndex == 2)
							{
								bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
							}
							else
							{
								if (descriptorIndex == 3)
								{
									bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
								}
								else
								{
									if (descriptorIndex == 4)
									{
										// The main-command table returns 216 at this index
										// instead.
										bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)214);
									}
									else
									{
										if (descriptorIndex == 5)
										{
											bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
										}
										else
										{
											if (descriptorIndex == 6)
											{
												bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)0);
											}
											else
											{
												if (descriptorIndex == 7)
												//port selectable
												{
													bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
												}
												else
												{
													if (descriptorIndex == 8)
													{
														// This text differs from the one at index 8 in the
														// main-command table. The other strings in this
														// table match it.
														bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("D6_LSM 800-Pinhole-X_Y_V01"));
													}
													else
													{
														if (descriptorIndex == 9)
														{
															// The long literal fits in a uint, so the cast keeps
															// its value.
															bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)20140425L);
														}
														else
														{
															if (descriptorIndex == 16)
															//SSN
															{
																bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("12345678"));
															}
															else
															{
																if (descriptorIndex == 17)
																//Artikelnr
																{
																	bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("000000-0000-000"));
																}
																else
																{
																	if (descriptorIndex == 18)
																	{
																		bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("STM32F103"));
																	}
																	else
																	{
																		if (descriptorIndex == 19)
																		//awaitSafeFlashStartup
																		{
																			bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																		}
																		else
																		{
																			if (descriptorIndex == 20)
																			//flash stayInBootloader
																			{
																				bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																			}
																			else
																			{
																				if (descriptorIndex == 32)
																				{
																					bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																				}
																				else
																				{
																					if (descriptorIndex == 33)
																					{
																						bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																					}
																					else
																					{
																						if (descriptorIndex == 34)
																						{
																							bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																						}
																						else
																						{
																							if (descriptorIndex == 35)
																							{
																								bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																							}
																							else
																							{
																								if (descriptorIndex == 36)
																								{
																									bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																								}
																								else
																								{
																									if (descriptorIndex == 37)
																									{
																										bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																									}
																									else
																									{
																										if (descriptorIndex == 38)
																										{
																											bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																										}
																										else
																										{
																											if (descriptorIndex == 39)
																											{
																												bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																											}
																											else
																											{
																												if (descriptorIndex == 48)
																												{
																													bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)256);
																												}
																												else
																												{
																													if (descriptorIndex == 49)
																													{
																														bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)2048);
																													}
																													else
																													{
																														if (descriptorIndex == 50)
																														{
																															bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)2048);
																														}
																														else
																														{
																															if (descriptorIndex == 51)
																															{
																																bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)0);
																															}
																															else
																															{
																																if (descriptorIndex == 64)
																																{
																																	bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("RTX51 Tiny"));
																																}
																																else
																																{
																																	if (descriptorIndex == 65)
																																	{
																																		bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("V2.02-SFR_Koop"));
																																	}
																																	else
																																	{
																																		if (descriptorIndex == 66)
																																		//BSP-Version
																																		{
																																			// Indices 66 to 68 pass a zero-length ASCII array.
																																			bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
																																		}
																																		else
																																		{
																																			if (descriptorIndex == 67)
																																			{
																																				bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
																																			}
																																			else
																																			{
																																				if (descriptorIndex == 68)
																																				{
																																					bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
																																				}
																																				else
																																				{
																																					if (descriptorIndex == 69)
																																					{
																																						bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("MCF RC1"));
																																					}
																																					else
																																					{
																																						if (descriptorIndex == 70)
																																						{
																																							bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("01.000"));
																																						}
																																						else
																																						{
																																							if (descriptorIndex == 71)
																																							{
																																								bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("11/07/2012"));
																																							}
																																							else
																																							{
																																								if (descriptorIndex == 72)
																																								{
																																									bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("MotorControl"));
																																								}
																																								else
																																								{
																																									if (descriptorIndex == 73)
																																									{
																																										bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("01.004"));
																																									}
																																									else
																																									{
																																										if (descriptorIndex == 74)
																																										{
																																											bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("10/02/2014"));
																																										}
																																										else
																																										{
																																											if (descriptorIndex == 75)
																																											//main cores in debug mode
																																											{
																																												// Index 75 is the last entry. Higher indices, and
																																												// the gaps, fall to the zero-byte reply below.
																																												bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																																											}
																																										}
																																									}
																																								}
																																							}
																																						}
																																					}
																																				}
																																			}
																																		}
																																	}
																																}
																															}
																														}
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					else if (descriptorId == 272)
					{
						//PH-Mode
						if (descriptorIndex == 22)
						// configured='true' 
						{
							// Ids 272 and 288 answer the same two indices with the same values:
							// index 22 gives byte 3 and index 23 gives ushort 16. Any other index
							// of these ids falls to the zero-byte reply below.
							bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)3);
						}
						else
						{
							if (descriptorIndex == 23)
							// REV-Index 16 
							{
								bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)16);
							}
						}
					}
					else if (descriptorId == 288)
					{
						//Grob-Mode
						if (descriptorIndex == 22)
						// configured='true' 
						{
							bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)3);
						}
						else if (descriptorIndex == 23)
						{
							// Uses else-if here, but it behaves the same as the nested form under
							// id 272.
							bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)16);
						}
					}

					// A matched descriptor returns its value after the request data, which is
					// passed back first.
					if (bAnswer != null)
					{
						m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, dataBytes, bAnswer);
						return true;
					}
					else
					{
						// Unmatched ids or indices still get a reply: one zero byte with error
						// code 0. A descriptor read of class 24 therefore always returns true
						// here. For example, id 5 index 1 matches nothing and is answered with 0.
						m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, dataBytes, (byte)0);
						return true;
					}
				}
			}

			if (CmdNr == 86)
			{
				// Status depends on the axis: 1 gives 5000, 2 gives 24000, and 128 gives 37. Any
				// other axis, including 0 when no data arrives, is answered with status 0 and no
				// error. In MTBSimLSM800MainCommands, the CmdNr 86 branch reports error 9 for an
				// unknown axis.
				if (cmdSubNr == 2 && CmdClass == 24)
				{
					short status = 0;
					if (axis == 1)
					{
						status = 5000; //dLSM800XYLowPowerTimeout from PosiControl_Settings
					}
					else if (axis == 2)
					{
						status = 24000; //dLSM800XYHighPowerTimeout from PosiControl_Settings
					}
					else if (axis == 128)
					{
						status = 37;
					}
					// The axis byte goes back together with its status, and the request counts as
					// handled.
					m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, errorCode, axis, status);
					return true;
				}
			}
			return false; 	//just return false if the command should be handled by another simulation
		}

		#endregion

		/// <summary>
		/// Stores the base that carries every reply. Nothing else is needed before ProcessCommand
		/// is called.
		/// </summary>
		public MTBSimLSM800PHCommands(MTBSimBaseCan29 CSBase)
		{
			m_CSBase = CSBase;
		}
	}
}
