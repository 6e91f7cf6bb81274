/*
 * Defines the account kinds, the carrier identifiers and the charge groups used with rating.
 * Carriers and ChargeGroupType fix the number of every member, so the integer value rather than
 * the order of declaration identifies a member. AccountType relies on implicit numbering, with
 * Unknown first.
 */
using System;

using Telrino.Core.Enums;

namespace Telrino.Core.Enums
{
    /// <summary>
    /// Values are implicit from 0, so Unknown is the default and inserting a member before
    /// ManualMeter would shift every number after it.
    /// </summary>
    public enum AccountType
    {
        Unknown,
        Normal,                                 // used for standard CapLink accounts
        ConsolidatedShipping,                   // used for consolidated invoicing accounts
        ElectronicCertified,                    // used for certified PC-Postage accounts
        URIParameter,                           // used to determine cost in PC-Postage calls
        ManualMeter                             // used for ManualMeter connectors
    }

				/// <summary>
				/// Every member has an explicit number, and the sequence has gaps, for example 7 to
				/// 9 and 103 to 105. A new carrier needs an unused number, and casting an unlisted
				/// integer yields a value that matches no name.
				/// </summary>
				public enum Carriers
				{
					/// <summary>
					/// 0 makes None the default value of a Carriers variable.
					/// </summary>
					None = 0,                      
					UPSAPI = 3,
					USPSPostage = 5,								
					DHLInternationalAPI = 7,
					CapitalLogisticsLTL = 9,          
					UPSServer = 12,
					USPSServer = 13, 
					AESDirect = 16,                
					FedExServer = 17,              
					DHLServer = 18,
					PurolatorServer = 21,          
					ICSCourierServer = 22,
					GenericPassThrough = 23,
					CanadaPostServer = 25,         
					CANPARServer = 26,  
					DHLCanadaServer = 27,          
					UPSCanadaServer = 28,
					FedEx3PLServer = 33,           
					/// <summary>
					/// This member is still defined, so integer 34 converts to a named value.
					/// </summary>
					UPSDLL = 34,                    //Obsolete					
					FalveyCargo = 41,		
					CapitalLogisticsRating = 42,	
					DHLGlobal = 45,                
					UPSMailInnovations = 46,       
					CTSILTL = 47,                  
					PurolatorCourierServer = 48,   
					FedExWebServices = 49,  
					DHLEuropeanServer = 51,        
					ManagementDynamics = 52,       
					ATS = 53,                       
					Dicom = 54,                     
					BAXGlobal = 55,  
					FedExSmartPostWebServices = 56,
					IOPUSPS = 57,                  
					FedExSmartPostServer = 58,     
					UPSSupplyChainSolutions = 59,  	
					UPSEurope = 61,                 
					EasternConnection = 62,        
					VelocityExpress = 63,          
					GlobalTranz = 64,              
					MidlandCourier = 65,           
					SpeeDee = 66,                  
					Ontrac = 67,                   
					Streamlite = 68,               
					RRDonnelly = 69,               
					LoneStarOvernight = 70,        
					GoldenStateOvernight = 71,     
					FedExUK = 72,					//For Connectors v1, now use FedExWebServices
					VisualCompliance = 73,         
					CardinalCouriers = 74,         
					ICSCourier = 75,               
					TNTExpress = 76,                //For Connectors v1, now use TNTExpressUK
					Sameday = 78,                   
					Dynamex = 79,                  
					AmberRoadTradeAutomation = 81, 	
					MPX = 82,                      
					UPSAirFreight = 83,
					GenericLTLCarrier = 84,        
					iParcel = 85,                  
					FedExFreight = 86,          
					UPSConsolidated = 87,        
					DHLGlobalMail = 88,         
					UrbanExpress = 89,           
					HazShipper = 90,              
					AmberRoadOnDemand = 91,			
					Aramex = 92,                  
					DPD = 93,                      
					DHLDEAPI = 94,               
					Spectrum = 95,               
					LabelMasterDGIS = 96,          
					TNTExpressUK = 97,            
					RoyalMail = 98,                
					UPSConsolidatedUK = 99,		
					Parcelforce = 100,             
					Yodel = 101,                   
					Hermes = 102,
					DX = 103,
					ACE  = 105,
					GCS   = 106
				}
}

namespace Telrino.Core.Enums
{
    /// <summary>
    /// Groups rates into charge group types for future purposes
    /// </summary>
    public enum ChargeGroupType
    {
        /// <summary>
        /// The members are declared out of numeric order. Sorting by value gives
        /// Accessorial_Charges 1, Correction_Charges 2, Shipping_Charges 3 and Total_Charges 4.
        /// </summary>
        Shipping_Charges = 3,      
        Accessorial_Charges = 1,   
        /// <summary>
        /// The name, including its underscore, is what ToString returns.
        /// </summary>
        Total_Charges = 4,         
        Correction_Charges = 2  
    }
}
