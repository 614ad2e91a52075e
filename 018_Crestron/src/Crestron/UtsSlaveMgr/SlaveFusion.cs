/*
 * Translates signal join numbers between a Fusion connection and the rest of the UTS program, for
 * digital, analog and serial signals. FusionJoinMapping holds hard-coded outbound tables that map
 * a UTS join to a Fusion join. It builds the inbound tables by inverting those, so the outbound
 * tables must be filled first. SlaveFusion opens a listening port for Fusion and builds one
 * mapping during Initialize, then uses it in both directions. Values received from Fusion are
 * looked up in the inbound tables and passed to the IPC server, while Send calls are looked up in
 * the outbound tables before the base class sends them. A lookup with no entry yields -1, and the
 * value is then dropped without notice.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;

using Crestron.Net;
using Crestron.Net.Socket;
using Crestron.Net.Utils;


namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Holds six join tables, one for each signal kind and direction. The outbound tables are
    /// written out literally and the inbound ones are their inverses, so a pair added to an
    /// outbound table becomes usable in both directions after Initialize.
    /// </summary>
    internal class FusionJoinMapping : IDisposable
    {
        private SlaveFusion m_SlaveFusion;
        /// <summary>
        /// Keys must be unique within one table, since Dictionary.Add throws on a repeat. The same
        /// UTS join may still appear in the digital, analog and serial tables independently; for
        /// example, 18503 is digital 114 and analog 305.
        /// </summary>
        private Dictionary<int, int> m_JoinMapDigitalOut; //Key = Join from UTS, Value = JoinOut to fusion
        private Dictionary<int, int> m_JoinMapAnalogOut; //Key = Join from UTS, Value = JoinOut to fusion
        private Dictionary<int, int> m_JoinMapSerialOut; //Key = Join from UTS, Value = JoinOut to fusion

        /// <summary>
        /// Filled only by InitInboundMap and null until Initialize runs, so an inbound lookup
        /// before then throws NullReferenceException.
        /// </summary>
        private Dictionary<int, int> m_JoinMapDigitalIn; //Key = JoinIn from fusion, Value = Join To UTS
        private Dictionary<int, int> m_JoinMapAnalogIn; //Key = JoinIn from fusion, Value = Join To UTS
        private Dictionary<int, int> m_JoinMapSerialIn; //Key = JoinIn from fusion, Value = Join To UTS
        /// <summary>
        /// Only stores the owner; every table stays null until Initialize is called.
        /// </summary>
        public FusionJoinMapping(SlaveFusion slave)
        {
            m_SlaveFusion = slave;
        }
        /// <summary>
        /// The order of these calls matters, because the inbound tables are built by walking the
        /// outbound ones. Calling this again replaces all six tables with new instances rather than
        /// adding to the existing ones.
        /// </summary>
        internal void Initialize() 
        {
            InitOutboundMap();
            InitInboundMap();
        }

        /// <summary>
        /// Fusion joins are grouped into ranges by kind: digital from 100, analog from 300 and
        /// serial from 500. Numbers skipped within a range have no UTS join, so signals on them are
        /// ignored in both directions. Everything runs in one try block, so a duplicate key makes
        /// Add throw and the catch logs it; the current table is left partly filled and the tables
        /// after it are not rebuilt.
        /// </summary>
        internal void InitOutboundMap()
        {
            try
            {
                // Each pair is written as UTS join first, Fusion join second. For example, UTS
                // 17216 goes out as Fusion 100, and Fusion 100 comes back as UTS 17216.
                m_JoinMapDigitalOut = new Dictionary<int, int>();
                m_JoinMapDigitalOut.Add(17216, 100);
                m_JoinMapDigitalOut.Add(17217, 101);
                m_JoinMapDigitalOut.Add(17231, 102);
                m_JoinMapDigitalOut.Add(17232, 103);
                m_JoinMapDigitalOut.Add(17300, 104);
                m_JoinMapDigitalOut.Add(17301, 105);
                m_JoinMapDigitalOut.Add(17329, 106);
                m_JoinMapDigitalOut.Add(17330, 107);
         
                // Fusion digital joins 108 to 111 are skipped here, so an incoming Fusion 109 has
                // no UTS join.
                m_JoinMapDigitalOut.Add(17941, 112);
                m_JoinMapDigitalOut.Add(17982, 113);
                m_JoinMapDigitalOut.Add(18503, 114);
                m_JoinMapDigitalOut.Add(18504, 115);
                m_JoinMapDigitalOut.Add(18516, 116);
                m_JoinMapDigitalOut.Add(18517, 117);
                m_JoinMapDigitalOut.Add(18518, 118);
                m_JoinMapDigitalOut.Add(18519, 119);
                m_JoinMapDigitalOut.Add(18520, 120);
                m_JoinMapDigitalOut.Add(18521, 121);
                m_JoinMapDigitalOut.Add(18523, 122);
                m_JoinMapDigitalOut.Add(18524, 123);
                m_JoinMapDigitalOut.Add(18532, 126);
                m_JoinMapDigitalOut.Add(18533, 127);
                m_JoinMapDigitalOut.Add(19552, 128);
                m_JoinMapDigitalOut.Add(19553, 129);

                m_JoinMapDigitalOut.Add(17312, 130);
                m_JoinMapDigitalOut.Add(17313, 131);
                m_JoinMapDigitalOut.Add(17317, 132);
                m_JoinMapDigitalOut.Add(17318, 133);
                m_JoinMapDigitalOut.Add(17322, 134);
                m_JoinMapDigitalOut.Add(17323, 135);
                m_JoinMapDigitalOut.Add(17327, 136);
                m_JoinMapDigitalOut.Add(17328, 137);
                m_JoinMapDigitalOut.Add(17333, 138);
                m_JoinMapDigitalOut.Add(17334, 139);
                m_JoinMapDigitalOut.Add(17335, 140);
                m_JoinMapDigitalOut.Add(17336, 141);
                m_JoinMapDigitalOut.Add(17341, 142);
                m_JoinMapDigitalOut.Add(17342, 143);
                m_JoinMapDigitalOut.Add(17346, 144);
                m_JoinMapDigitalOut.Add(17347, 145);
                m_JoinMapDigitalOut.Add(17352, 146);
                m_JoinMapDigitalOut.Add(17353, 147);
                m_JoinMapDigitalOut.Add(17357, 148);
                m_JoinMapDigitalOut.Add(17358, 149);
                m_JoinMapDigitalOut.Add(17359, 150);
                m_JoinMapDigitalOut.Add(17360, 151);
                m_JoinMapDigitalOut.Add(17364, 152);
                m_JoinMapDigitalOut.Add(17365, 153);
                m_JoinMapDigitalOut.Add(17378, 154);
                m_JoinMapDigitalOut.Add(17379, 155);
                m_JoinMapDigitalOut.Add(17380, 156);
                m_JoinMapDigitalOut.Add(17381, 157);
                m_JoinMapDigitalOut.Add(18539, 158);
                m_JoinMapDigitalOut.Add(18540, 159);
                m_JoinMapDigitalOut.Add(18541, 160);
                m_JoinMapDigitalOut.Add(18542, 161);
                m_JoinMapDigitalOut.Add(18543, 162);
                m_JoinMapDigitalOut.Add(18549, 163);
                m_JoinMapDigitalOut.Add(18550, 164);
                m_JoinMapDigitalOut.Add(18551, 165);
                m_JoinMapDigitalOut.Add(18552, 166);
                m_JoinMapDigitalOut.Add(18553, 167);
                m_JoinMapDigitalOut.Add(18554, 168);
                m_JoinMapDigitalOut.Add(19554, 169);
                m_JoinMapDigitalOut.Add(19555, 170);
                m_JoinMapDigitalOut.Add(19556, 171);
                m_JoinMapDigitalOut.Add(19557, 172);

                // Keys are not added in ascending order (27347 before 27302); only the pairs
                // themselves matter to the lookups, not the order of the Add calls.
                m_JoinMapDigitalOut.Add(27347, 173);
                m_JoinMapDigitalOut.Add(27348, 174);
                m_JoinMapDigitalOut.Add(27302, 175);
                m_JoinMapDigitalOut.Add(27303, 176);
                m_JoinMapDigitalOut.Add(27598, 177);
                m_JoinMapDigitalOut.Add(27599, 178);
                m_JoinMapDigitalOut.Add(18557, 179);
                m_JoinMapDigitalOut.Add(18558, 180);
                m_JoinMapDigitalOut.Add(18535, 181);
                m_JoinMapDigitalOut.Add(18559, 182);
                m_JoinMapDigitalOut.Add(18536, 183);
                m_JoinMapDigitalOut.Add(18560, 184);
                m_JoinMapDigitalOut.Add(27331, 185);
                m_JoinMapDigitalOut.Add(27332, 186);
                m_JoinMapDigitalOut.Add(18561, 187);
                m_JoinMapDigitalOut.Add(17954, 188);
                m_JoinMapDigitalOut.Add(17955, 189);
                m_JoinMapDigitalOut.Add(17233, 190);
                m_JoinMapDigitalOut.Add(17234, 191);
                m_JoinMapDigitalOut.Add(27700, 192);
                m_JoinMapDigitalOut.Add(27701, 193);
                m_JoinMapDigitalOut.Add(27702, 194);
                m_JoinMapDigitalOut.Add(27703, 195);
                m_JoinMapDigitalOut.Add(27704, 196);
                m_JoinMapDigitalOut.Add(27705, 197);
                m_JoinMapDigitalOut.Add(27706, 198);
                m_JoinMapDigitalOut.Add(27707, 199);
                m_JoinMapDigitalOut.Add(27708, 200);
                m_JoinMapDigitalOut.Add(27709, 201);
                m_JoinMapDigitalOut.Add(27710, 202);
                m_JoinMapDigitalOut.Add(27711, 203);
                m_JoinMapDigitalOut.Add(27712, 204);
                m_JoinMapDigitalOut.Add(27713, 205);
                m_JoinMapDigitalOut.Add(27714, 206);
                // Fusion digital joins 207 to 209 and 211 are left unassigned around these
                // entries, so those incoming joins are dropped.
                m_JoinMapDigitalOut.Add(27718, 210);
                m_JoinMapDigitalOut.Add(27720, 212);
                m_JoinMapDigitalOut.Add(27721, 213);
                m_JoinMapDigitalOut.Add(27722, 214);
                m_JoinMapDigitalOut.Add(27723, 215);
                m_JoinMapDigitalOut.Add(27724, 216);
                m_JoinMapDigitalOut.Add(27725, 217);
                m_JoinMapDigitalOut.Add(17369, 218);
                m_JoinMapDigitalOut.Add(17370, 219);
                m_JoinMapDigitalOut.Add(17372, 220);
                m_JoinMapDigitalOut.Add(17373, 221);
                m_JoinMapDigitalOut.Add(17374, 222);
                m_JoinMapDigitalOut.Add(17375, 223);
                m_JoinMapDigitalOut.Add(17377, 224);
                m_JoinMapDigitalOut.Add(17386, 225);
                m_JoinMapDigitalOut.Add(17387, 226);
                m_JoinMapDigitalOut.Add(17388, 227);
                m_JoinMapDigitalOut.Add(17390, 228);
                m_JoinMapDigitalOut.Add(17391, 229);

                m_JoinMapDigitalOut.Add(17350, 230);
                m_JoinMapDigitalOut.Add(17351, 231);

                m_JoinMapDigitalOut.Add(27729, 232);
                m_JoinMapDigitalOut.Add(27727, 233);
                m_JoinMapDigitalOut.Add(27728, 234);
                m_JoinMapDigitalOut.Add(27731, 235);
                m_JoinMapDigitalOut.Add(27732, 236);
                m_JoinMapDigitalOut.Add(27738, 237);
                m_JoinMapDigitalOut.Add(27739, 238);
                m_JoinMapDigitalOut.Add(27741, 239);
                m_JoinMapDigitalOut.Add(27742, 240);
                m_JoinMapDigitalOut.Add(27744, 241);
                m_JoinMapDigitalOut.Add(27751, 242);
                m_JoinMapDigitalOut.Add(27752, 243);
                m_JoinMapDigitalOut.Add(27753, 244);
                m_JoinMapDigitalOut.Add(27754, 245);
                m_JoinMapDigitalOut.Add(27755, 246);
                m_JoinMapDigitalOut.Add(27756, 247);
                m_JoinMapDigitalOut.Add(27757, 248);
                m_JoinMapDigitalOut.Add(27758, 249);

                m_JoinMapDigitalOut.Add(18494, 250);
                m_JoinMapDigitalOut.Add(18495, 251);

                m_JoinMapDigitalOut.Add(27360, 252);

                m_JoinMapDigitalOut.Add(27764, 253);
                m_JoinMapDigitalOut.Add(27765, 254);
                m_JoinMapDigitalOut.Add(27766, 255);
                m_JoinMapDigitalOut.Add(27767, 256);
                m_JoinMapDigitalOut.Add(27774, 257);
                m_JoinMapDigitalOut.Add(27781, 258);
                m_JoinMapDigitalOut.Add(27782, 259);
                m_JoinMapDigitalOut.Add(27784, 260);
                m_JoinMapDigitalOut.Add(27785, 261);
                m_JoinMapDigitalOut.Add(27786, 262);
                m_JoinMapDigitalOut.Add(27787, 263);
                m_JoinMapDigitalOut.Add(27788, 264);
                m_JoinMapDigitalOut.Add(27789, 265);
                m_JoinMapDigitalOut.Add(27790, 266);
                m_JoinMapDigitalOut.Add(27791, 267);
                m_JoinMapDigitalOut.Add(27792, 268);
                m_JoinMapDigitalOut.Add(27793, 269);
                m_JoinMapDigitalOut.Add(27794, 270);
                m_JoinMapDigitalOut.Add(27795, 271);
                m_JoinMapDigitalOut.Add(27796, 272);
                m_JoinMapDigitalOut.Add(27797, 273);
                m_JoinMapDigitalOut.Add(27798, 274);
                m_JoinMapDigitalOut.Add(27800, 275);
                m_JoinMapDigitalOut.Add(27801, 276);
                m_JoinMapDigitalOut.Add(27802, 277);
                m_JoinMapDigitalOut.Add(27803, 278);
                m_JoinMapDigitalOut.Add(27804, 279);
                m_JoinMapDigitalOut.Add(27805, 280);
                m_JoinMapDigitalOut.Add(27806, 281);
                m_JoinMapDigitalOut.Add(27807, 282);
                m_JoinMapDigitalOut.Add(27808, 283);
                m_JoinMapDigitalOut.Add(27809, 284);
                m_JoinMapDigitalOut.Add(27810, 285);

                m_JoinMapDigitalOut.Add(27826, 286);
                m_JoinMapDigitalOut.Add(27827, 287);


                //Analog
                m_JoinMapAnalogOut = new Dictionary<int, int>();
                // Analog pairs start at Fusion 300. Several UTS joins here, such as 17329 and
                // 27700, are also digital keys, which is allowed because each kind has its own
                // table.
                m_JoinMapAnalogOut.Add(17201, 300);
                m_JoinMapAnalogOut.Add(17203, 301);
                m_JoinMapAnalogOut.Add(17307, 302);
                m_JoinMapAnalogOut.Add(18502, 304);
                m_JoinMapAnalogOut.Add(18503, 305);
                m_JoinMapAnalogOut.Add(18504, 306);
                // Fusion analog joins 307 to 312 are skipped, so 18504 maps to 306 and the next
                // entry, 18511, maps to 313.
                m_JoinMapAnalogOut.Add(18511, 313);
                m_JoinMapAnalogOut.Add(18512, 314);
                m_JoinMapAnalogOut.Add(18513, 315);
                m_JoinMapAnalogOut.Add(18514, 316);
                m_JoinMapAnalogOut.Add(18515, 317);
                m_JoinMapAnalogOut.Add(18516, 318);
                m_JoinMapAnalogOut.Add(18517, 319);
                m_JoinMapAnalogOut.Add(19429, 320);
                m_JoinMapAnalogOut.Add(19430, 321);
                m_JoinMapAnalogOut.Add(17308, 322);
                m_JoinMapAnalogOut.Add(17329, 323);
                m_JoinMapAnalogOut.Add(17334, 324);
                m_JoinMapAnalogOut.Add(17336, 325);
                m_JoinMapAnalogOut.Add(17340, 326);
                m_JoinMapAnalogOut.Add(17342, 327);
                m_JoinMapAnalogOut.Add(17344, 328);
                m_JoinMapAnalogOut.Add(18519, 329);
                m_JoinMapAnalogOut.Add(19437, 330);
                m_JoinMapAnalogOut.Add(27210, 331);
                m_JoinMapAnalogOut.Add(17202, 332);
                m_JoinMapAnalogOut.Add(27700, 333);
                m_JoinMapAnalogOut.Add(17347, 334);
                m_JoinMapAnalogOut.Add(17348, 335);
                m_JoinMapAnalogOut.Add(17349, 336);
                m_JoinMapAnalogOut.Add(27702, 337);
                m_JoinMapAnalogOut.Add(27701, 338);
                m_JoinMapAnalogOut.Add(27704, 339);
                m_JoinMapAnalogOut.Add(27705, 340);
                m_JoinMapAnalogOut.Add(27706, 341);
                m_JoinMapAnalogOut.Add(27810, 342);
                m_JoinMapAnalogOut.Add(27811, 343);
                m_JoinMapAnalogOut.Add(27812, 344);

                //Serial
               
                m_JoinMapSerialOut = new Dictionary<int, int>();
                // Serial pairs start at Fusion 500. The UTS key 17300 here is also digital key
                // 17300, which maps to 104; the two are kept apart by the separate tables.
                m_JoinMapSerialOut.Add(17300, 500);
                m_JoinMapSerialOut.Add(17903, 501);
                m_JoinMapSerialOut.Add(17904, 502);
                m_JoinMapSerialOut.Add(17905, 503);
                m_JoinMapSerialOut.Add(17906, 504);
                m_JoinMapSerialOut.Add(17907, 505);
                m_JoinMapSerialOut.Add(17908, 506);
                m_JoinMapSerialOut.Add(17909, 507);
                m_JoinMapSerialOut.Add(17910, 508);
                m_JoinMapSerialOut.Add(17911, 509);
                m_JoinMapSerialOut.Add(17912, 510);
                m_JoinMapSerialOut.Add(17914, 511);
                m_JoinMapSerialOut.Add(17916, 512);
                m_JoinMapSerialOut.Add(17918, 513);
                m_JoinMapSerialOut.Add(17919, 514);
                m_JoinMapSerialOut.Add(17920, 515);
                m_JoinMapSerialOut.Add(17921, 516);
                m_JoinMapSerialOut.Add(32785, 517);
                m_JoinMapSerialOut.Add(33022, 518);
                m_JoinMapSerialOut.Add(20300, 519);
                m_JoinMapSerialOut.Add(20302, 520);
                m_JoinMapSerialOut.Add(20023, 521);
                m_JoinMapSerialOut.Add(20024, 522);
                m_JoinMapSerialOut.Add(20301, 523);
                m_JoinMapSerialOut.Add(20303, 524);
                m_JoinMapSerialOut.Add(20304, 525);
                m_JoinMapSerialOut.Add(20305, 526);
                m_JoinMapSerialOut.Add(17309, 527);
                m_JoinMapSerialOut.Add(33026, 528);
                m_JoinMapSerialOut.Add(33027, 529);
                m_JoinMapSerialOut.Add(33028, 530);
                m_JoinMapSerialOut.Add(33029, 531);
                m_JoinMapSerialOut.Add(33030, 532);
                m_JoinMapSerialOut.Add(33032, 533);
                m_JoinMapSerialOut.Add(33033, 534);
                m_JoinMapSerialOut.Add(33034, 535);
                m_JoinMapSerialOut.Add(33035, 536);
                m_JoinMapSerialOut.Add(33036, 537);
                m_JoinMapSerialOut.Add(33037, 538);
                m_JoinMapSerialOut.Add(33038, 539);
                m_JoinMapSerialOut.Add(33039, 540);
                m_JoinMapSerialOut.Add(33040, 541);
                m_JoinMapSerialOut.Add(33041, 542);
                m_JoinMapSerialOut.Add(33042, 543);
                m_JoinMapSerialOut.Add(20306, 544);
                m_JoinMapSerialOut.Add(20307, 545);
                m_JoinMapSerialOut.Add(20308, 546);
                m_JoinMapSerialOut.Add(27710, 547);
                m_JoinMapSerialOut.Add(27711, 548);
                m_JoinMapSerialOut.Add(27712, 549);
                m_JoinMapSerialOut.Add(27713, 550);
                m_JoinMapSerialOut.Add(27714, 551);
                m_JoinMapSerialOut.Add(27715, 552);
                m_JoinMapSerialOut.Add(27702, 553);
                m_JoinMapSerialOut.Add(27703, 554);
                m_JoinMapSerialOut.Add(27704, 555);
                m_JoinMapSerialOut.Add(27705, 556);
                m_JoinMapSerialOut.Add(27706, 557);
                m_JoinMapSerialOut.Add(27707, 558);
                m_JoinMapSerialOut.Add(27708, 559);
                m_JoinMapSerialOut.Add(27709, 560);
                // Fusion serial joins 561 and 562 are not assigned, so the numbering jumps from
                // 560 to 563.
                m_JoinMapSerialOut.Add(27723, 563);
                m_JoinMapSerialOut.Add(20029, 564);
                m_JoinMapSerialOut.Add(20031, 565);
                m_JoinMapSerialOut.Add(20032, 566);
                m_JoinMapSerialOut.Add(27722, 567);
                m_JoinMapSerialOut.Add(27724, 568);
                m_JoinMapSerialOut.Add(27726, 569);
                m_JoinMapSerialOut.Add(33049, 570);
                m_JoinMapSerialOut.Add(33050, 571);
                m_JoinMapSerialOut.Add(33075, 572);
                m_JoinMapSerialOut.Add(33076, 573);
                m_JoinMapSerialOut.Add(34001, 574);
                m_JoinMapSerialOut.Add(34002, 575);
                m_JoinMapSerialOut.Add(34003, 576);
                m_JoinMapSerialOut.Add(34004, 577);
                m_JoinMapSerialOut.Add(34005, 578);
                m_JoinMapSerialOut.Add(34006, 579);
                m_JoinMapSerialOut.Add(34007, 580);
                m_JoinMapSerialOut.Add(34008, 581);
               
            }
            catch(Exception e)
            {
                // Only the message is logged and the exception is not rethrown, so Initialize
                // continues into InitInboundMap with whatever the tables hold at this point.
                DbgTrace.TraceError("[FusionJoinMapping][InitOutboundMap] Exception Initialize, err={0}", e.Message);
            }
        }

        /// <summary>
        /// Builds each inbound table by swapping the key and value of the matching outbound pair,
        /// so the Fusion join becomes the key; for example, the digital pair 17216→100 yields
        /// 100→17216. There is no try block here. A Fusion join used twice in one outbound table
        /// makes Add throw ArgumentException, and a null outbound table makes foreach throw
        /// NullReferenceException; both go up to the caller.
        /// </summary>
        private void InitInboundMap()
        {
            m_JoinMapDigitalIn = new Dictionary<int, int>();
            foreach (KeyValuePair<int,int> list in m_JoinMapDigitalOut)
            {
                m_JoinMapDigitalIn.Add(list.Value, list.Key);
            }

            m_JoinMapAnalogIn = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> list in m_JoinMapAnalogOut)
            {
                m_JoinMapAnalogIn.Add(list.Value, list.Key);
            }
            m_JoinMapSerialIn = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> list in m_JoinMapSerialOut)
            {
                m_JoinMapSerialIn.Add(list.Value, list.Key);
            }
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Looks up a Fusion join in the inbound digital table and returns its UTS join, or -1 when
        /// there is no entry. -1 works as a marker because every mapped join is positive.
        /// </summary>
        internal int GetMappedInboundDigitalJoin(int iJoinIn)
        {
            int iReturn = 0;
            if(m_JoinMapDigitalIn.TryGetValue(iJoinIn, out iReturn))
                return iReturn;
            return -1;
        }
        /// <summary>
        /// Same pattern against the analog table; for example, Fusion 300 returns UTS 17201 and
        /// Fusion 303 returns -1.
        /// </summary>
        internal int GetMappedInboundAnalogJoin(int iJoinIn)
        {
            int iReturn = 0;
            if (m_JoinMapAnalogIn.TryGetValue(iJoinIn, out iReturn))
                return iReturn;
            return -1;
        }
        /// <summary>
        /// Same pattern against the serial table; for example, Fusion 500 returns UTS 17300.
        /// </summary>
        internal int GetMappedInboundSerialJoin(int iJoinIn)
        {
            int iReturn = 0;
            if (m_JoinMapSerialIn.TryGetValue(iJoinIn, out iReturn))
                return iReturn;
            return -1;
        }
        
        /// <summary>
        /// Reverse direction: takes a UTS join key and returns the Fusion digital join, or -1 when
        /// that UTS join has no entry in the outbound digital table.
        /// </summary>
        internal int GetMappedOutboundDigitalJoin(int iJoinIn)
        {
            int iReturn = 0;
            if(m_JoinMapDigitalOut.TryGetValue(iJoinIn, out iReturn))
                return iReturn;
            return -1;
        }
        /// <summary>
        /// Outbound analog lookup. For example, UTS 17201 returns 300, and a UTS join that appears
        /// only in the digital table returns -1 here.
        /// </summary>
        internal int GetMappedOutboundAnalogJoin(int iJoinIn)
        {
            int iReturn = 0;
            if (m_JoinMapAnalogOut.TryGetValue(iJoinIn, out iReturn))
                return iReturn;
            return -1; 
        }
        /// <summary>
        /// Outbound serial lookup; for example, UTS 34008 returns 581.
        /// </summary>
        internal int GetMappedOutboundSerialJoin(int iJoinIn)
        {
            int iReturn = 0;
            if (m_JoinMapSerialOut.TryGetValue(iJoinIn, out iReturn))
                return iReturn;
            return -1;
        }

    }

    /// <summary>
    /// A slave server that faces Fusion. It relies on the base class for the listener and message
    /// handling and overrides only the receive handlers and the Send methods, so that joins are
    /// translated through m_JoinMap.
    /// </summary>
    internal class SlaveFusion : SlaveServerBase
    {
        /// <summary>
        /// Created once by InitializeJoinMap and shared by every receive handler and Send method;
        /// it is null until Initialize has run.
        /// </summary>
        protected FusionJoinMapping m_JoinMap;

        public SlaveFusion(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) : base(ipcServer, mainWindow, type)
        {
 
        }

        /// <summary>
        /// Opens the Fusion listening port first and builds the join map second. Any exception from
        /// either step is logged and swallowed, so the method returns normally and callers get no
        /// sign of failure.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                DbgTrace.TraceError("[SlaveFusion][Initialize] Create Server port");
                // m_JoinMap is still null at this point. A receive handler that runs before the
                // map is built logs the exception from its catch block and forwards nothing.
                StartListen((int)TcpPort.FusionRV);
                DbgTrace.TraceError("[SlaveFusion][Initialize] Initialize Join Map");
                InitializeJoinMap();
                DbgTrace.TraceError("[SlaveFusion][Initialize] Done");
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("[SlaveFusion][Initialize] Exception Slavefusion Initialize, err={0}", e.Message);
            }
          }

        /// <summary>
        /// Builds the mapping only on the first call; later calls keep the existing instance.
        /// Because m_JoinMap is assigned before its Initialize runs, a failure inside Initialize
        /// leaves a non-null map with unfilled tables, and later calls will not rebuild it.
        /// </summary>
        protected void InitializeJoinMap()
        {
            if (m_JoinMap == null)
            {
                m_JoinMap = new FusionJoinMapping(this);
                m_JoinMap.Initialize();
            }
        }

        protected override void OnClearAll(TcpCipEventArgs args)
        {
            base.OnClearAll(args);
        }

        /// <summary>
        /// Handles a digital value received from Fusion: MsgId is the Fusion join, which is
        /// translated to a UTS join and passed to the IPC server tagged as FusionRV. For example,
        /// Fusion 100 with value 1 becomes OnDigitalSlave for UTS 17216 with value 1, while Fusion
        /// 109 goes nowhere.
        /// </summary>
        protected override void OnDigital(TcpCipEventArgs args)
        {
            try
            {
                DbgTrace.TraceError("From fusion digital={0}, value{1}", args.CnsMsg.MsgId, args.CnsMsg.IntValue);
                // Returns -1 for a join with no entry, and the next check uses that to drop the
                // message.
                int iJoinOut = m_JoinMap.GetMappedInboundDigitalJoin(args.CnsMsg.MsgId);
                if (iJoinOut != -1)
                {
                    // The int UTS join is cast to the Digital type, and the value is narrowed to
                    // short before forwarding.
                    m_ipcServer.OnDigitalSlave((Digital)iJoinOut, (short)args.CnsMsg.IntValue, SlaveType.FusionRV, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveFusion OnDigital, err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Same flow for analog: the Fusion join in MsgId is mapped through the inbound analog
        /// table and forwarded as an Analog join with a short value. For example, Fusion 305
        /// arrives as UTS 18503.
        /// </summary>
        protected override void OnAnalog(TcpCipEventArgs args)
        {
            try
            {
                DbgTrace.TraceVerbose("From fusion analog={0}, value{1}", args.CnsMsg.MsgId, args.CnsMsg.IntValue);
                int iJoinOut = m_JoinMap.GetMappedInboundAnalogJoin(args.CnsMsg.MsgId);
                if(iJoinOut != -1)
                {
                    m_ipcServer.OnAnalogSlave((Analog)iJoinOut, (short)args.CnsMsg.IntValue, SlaveType.FusionRV, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveFusion OnAnalog, err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Serial values are forwarded as the received string without conversion, after the same
        /// inbound lookup; unmapped joins such as Fusion 561 are dropped.
        /// </summary>
        protected override void OnSerial(TcpCipEventArgs args)
        {
            try
            {
                DbgTrace.TraceVerbose("From fusion serial={0}, value{1}", args.CnsMsg.MsgId, args.CnsMsg.StringValue);
                int iJoinOut = m_JoinMap.GetMappedInboundSerialJoin(args.CnsMsg.MsgId);
                if (iJoinOut != -1)
                {
                    m_ipcServer.OnSerialSlave((Serial)iJoinOut, args.CnsMsg.StringValue, SlaveType.FusionRV, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception SlaveFusion OnSerial, err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Called with a UTS join. Only joins in the outbound digital table reach the base class,
        /// renumbered to their Fusion join; for example, SendDigital(17217, 1) sends Fusion join
        /// 101. There is no try block here, so a map that was never built surfaces to the caller as
        /// an exception.
        /// </summary>
        public override void SendDigital(int iJoinOut, int iValue)
        {
            int iOut = m_JoinMap.GetMappedOutboundDigitalJoin(iJoinOut);
            if (iOut != -1)
            {
                base.SendDigital(iOut, iValue);
            }
        }
        /// <summary>
        /// Analog version: UTS 27812 goes out as Fusion 344, and any UTS join without an analog
        /// entry is ignored without notice.
        /// </summary>
        public override void SendAnalog(int iJoinOut, int iValue)
        {
            int iOut = m_JoinMap.GetMappedOutboundAnalogJoin(iJoinOut);
            if (iOut != -1)
            {
                base.SendAnalog(iOut, iValue);
            }
        }
        /// <summary>
        /// Serial version: once the join is mapped, the string is passed through unchanged; for
        /// example, UTS 17903 becomes Fusion 501.
        /// </summary>
        public override void SendSerial(int iJoinOut, string str)
        {
            int iOut = m_JoinMap.GetMappedOutboundSerialJoin(iJoinOut);
            if (iOut != -1)
            {
                base.SendSerial(iOut, str);
            }
        }
    }
}
