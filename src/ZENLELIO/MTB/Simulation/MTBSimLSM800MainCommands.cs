using System;
using System.Text;
using log4net;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimLSM800MainCommands : IMTBSimCan29Component
	{
		private MTBSimBaseCan29 m_CSBase;

		#region interface IMTBSimCAN29Component

		public virtual void LocksChanged(object locks)
		{
		}

		public virtual void Dispose()
		{
		}

		public virtual void InitFromXML(System.Xml.XmlNode node)
		{
		}

		public virtual void StartSimulation()
		{
		}

		public virtual bool ProcessCommand(short DestAddr, short SourceAddr, short CmdClass, short CmdNr, short cmdSubNr, short procID, byte[] dataBytes)
		{
			byte cmdServete = 0;
			if (dataBytes != null)
			{
				cmdServete = dataBytes[0];
			}

			short daState = 0;

			if (CmdNr == 2)
			{
				byte[] sAnswer = null;
				if (((CmdClass == 24)) && ((cmdSubNr >= 4)) && ((cmdSubNr <= 15)))
				{
					if (cmdSubNr == 4)
					{
						sAnswer = Encoding.ASCII.GetBytes("STM32F103");
					}

					if (cmdSubNr == 5)
					{
						sAnswer = Encoding.ASCII.GetBytes("01.000");
					}

					if (cmdSubNr == 6)
					{
						sAnswer = Encoding.ASCII.GetBytes("11/07/2012");
					}

					if (cmdSubNr == 7)
					{
						sAnswer = Encoding.ASCII.GetBytes("01.004");
					}

					if (cmdSubNr == 8)
					{
						sAnswer = Encoding.ASCII.GetBytes("10/02/2014");
					}

					if (cmdSubNr == 9)
					{
						sAnswer = Encoding.ASCII.GetBytes("YoungControl");
					}

					if (cmdSubNr == 10)
					{
						sAnswer = Encoding.ASCII.GetBytes("MCF RC1");
					}

					if (cmdSubNr == 14)
					{
						sAnswer = Encoding.ASCII.GetBytes("MotorControl");
					}

					if (cmdSubNr == 15)
					{
						sAnswer = Encoding.ASCII.GetBytes("12345678");
					}
				}

				if (sAnswer != null)
				{
					m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, daState, sAnswer);
					return true;
				}
			}

			if (CmdNr == 86)
			{
				if (((cmdSubNr == 32)) && ((CmdClass == 24)))
				{
					var i16Ans = (short)0;
					if (cmdServete == 1)
					{
						i16Ans = 1500;
					}
					else if (cmdServete == 2)
					{
						i16Ans = 3000;
					}
					else if (cmdServete == 3)
					{
						i16Ans = 2500;
					}
					else if (cmdServete == 4)
					{
						i16Ans = 15000;
					}
					else if (cmdServete == 5)
					{
						i16Ans = 3300;
					}
					else if (cmdServete == 6)
					{
						i16Ans = 1800;
					}
					else if (cmdServete == 7)
					{
						i16Ans = 1200;
					}
					else if (cmdServete == 8)
					{
						i16Ans = 5000;
					}
					else if (cmdServete == 9)
					{
						i16Ans = 5000;
					}
					else if (cmdServete == 10)
					{
						i16Ans = 5000;
					}
					else if (cmdServete == 11)
					{
						i16Ans = 1023;
					}
					else if (cmdServete == 12)
					{
						i16Ans = 1023;
					}
					else if (cmdServete == 13)
					{
						i16Ans = 3700;
					}
					else
					{
						daState = 9;
					}

					m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, daState, cmdServete, i16Ans);
					return true;
				}
			}

			if (CmdNr == 16)
			{
				if (((cmdSubNr == 240)) && ((CmdClass == 24)))
				{
					var ui16ADC = MTBTool.ConvertCan29UShort(dataBytes, 0);
					m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, daState, ui16ADC, (ushort)0);
					return true;
				}
			}

			if (((CmdNr == 21)) && ((cmdSubNr == 4)) && ((CmdClass == 24)))
			{
				var ui16AdrVer = MTBTool.ConvertCan29UShort(dataBytes, 0);
				var crHW = dataBytes[2];
				byte[] bAnswer = null;
				if (ui16AdrVer == 1)
				{
					if (crHW == 1)
					{
						bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("YoungControl"));
					}
					else
					{
						if (crHW == 2)
						{
							bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
						}
						else
						{
							if (crHW == 3)
							{
								bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
							}
							else
							{
								if (crHW == 4)
								{
									bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)216);
								}
								else
								{
									if (crHW == 5)
									{
										bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
									}
									else
									{
										if (crHW == 6)
										{
											bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)0);
										}
										else
										{
											if (crHW == 7)
											//port selectable
											{
												bAnswer = MTBTool.ConvertCan29Data((byte)5, (ushort)1);
											}
											else
											{
												if (crHW == 8)
												{
													bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("D8_LSM 800-YoungControl_V01"));
												}
												else
												{
													if (crHW == 9)
													{
														bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)20140425L);
													}
													else
													{
														if (crHW == 16)
														//SSN
														{
															bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("12345678"));
														}
														else
														{
															if (crHW == 17)
															//Artikelnr
															{
																bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("000000-0000-000"));
															}
															else
															{
																if (crHW == 18)
																{
																	bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("STM32F103"));
																}
																else
																{
																	if (crHW == 19)
																	//awaitSafeFlashStartup
																	{
																		bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																	}
																	else
																	{
																		if (crHW == 20)
																		//flash stayInBootloader
																		{
																			bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																		}
																		else
																		{
																			if (crHW == 32)
																			{
																				bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																			}
																			else
																			{
																				if (crHW == 33)
																				{
																					bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																				}
																				else
																				{
																					if (crHW == 34)
																					{
																						bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																					}
																					else
																					{
																						if (crHW == 35)
																						{
																							bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																						}
																						else
																						{
																							if (crHW == 36)
																							{
																								bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																							}
																							else
																							{
																								if (crHW == 37)
																								{
																									bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																								}
																								else
																								{
																									if (crHW == 38)
																									{
																										bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)1);
																									}
																									else
																									{
																										if (crHW == 39)
																										{
																											bAnswer = MTBTool.ConvertCan29Data((byte)3, (byte)0);
																										}
																										else
																										{
																											if (crHW == 48)
																											{
																												bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)256);
																											}
																											else
																											{
																												if (crHW == 49)
																												{
																													bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)2048);
																												}
																												else
																												{
																													if (crHW == 50)
																													{
																														bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)2048);
																													}
																													else
																													{
																														if (crHW == 51)
																														{
																															bAnswer = MTBTool.ConvertCan29Data((byte)7, (uint)0);
																														}
																														else
																														{
																															if (crHW == 64)
																															{
																																bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("RTX51 Tiny"));
																															}
																															else
																															{
																																if (crHW == 65)
																																{
																																	bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("V2.02-SFR_Koop"));
																																}
																																else
																																{
																																	if (crHW == 66)
																																	//BSP-Version
																																	{
																																		bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
																																	}
																																	else
																																	{
																																		if (crHW == 67)
																																		{
																																			bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
																																		}
																																		else
																																		{
																																			if (crHW == 68)
																																			{
																																				bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes(""));
																																			}
																																			else
																																			{
																																				if (crHW == 69)
																																				{
																																					bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("MCF RC1"));
																																				}
																																				else
																																				{
																																					if (crHW == 70)
																																					{
																																						bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("01.000"));
																																					}
																																					else
																																					{
																																						if (crHW == 71)
																																						{
																																							bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("11/07/2012"));
																																						}
																																						else
																																						{
																																							if (crHW == 72)
																																							{
																																								bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("MotorControl"));
																																							}
																																							else
																																							{
																																								if (crHW == 73)
																																								{
																																									bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("01.004"));
																																								}
																																								else
																																								{
																																									if (crHW == 74)
																																									{
																																										bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("10/02/2014"));
																																									}
																																									else
																																									{
																																										if (crHW == 75)
																																										//main cores in debug mode
																																										{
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
				else if (ui16AdrVer == 329)
				{
					if (crHW == 1)
					//GUID
					{
						bAnswer = MTBTool.ConvertCan29Data((byte)1, Encoding.ASCII.GetBytes("Application0123"));
					}
				}
				if (bAnswer != null)
				{
					m_CSBase.Can29Answer(8, CmdNr, cmdSubNr, procID, daState, dataBytes, bAnswer);
					return true;
				}
			}
			return false;
		}

		#endregion

		public MTBSimLSM800MainCommands(MTBSimBaseCan29 CSBase)
		{
			m_CSBase = CSBase;
		}
	}
}
