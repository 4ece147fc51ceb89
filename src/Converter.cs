/*
 * Reads a text scene file line by line, collects each object block's name, archetype, position,
 * scale and rotation into a preallocated list, and writes a Lua script that spawns those objects.
 * A public ConvertTo method sets the mode flags, scans the file for "ArchetypeInstance =" and "Cog
 * =" markers, and hands the shared enumerator to a block reader. The reader calls the Helper
 * methods to fill the list slot at objectCount, then advances objectCount. GenerateObjectText
 * turns the filled slots into Lua text whose layout depends on the mode. The list and counter are
 * never reset, so one instance serves one conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ZeroToLua
{
    /// <summary>
    /// One collected object; trans, scale and rot hold argument text already formatted for the Lua
    /// SetTransAll, SetScaleAll and SetRotAll calls, not numbers.
    /// </summary>
    class COREObject
    {
        public string archetype;
        public string objectName;
        public string trans;
        public string scale;
        public string rot;

        public string Getarchetype()
        {
            return "";
        }
    }

    /// <summary>
    /// Camera values kept as text cut from the source file; HelperCamera fills FoV and NearPlane
    /// and sets active, leaving FarPlane untouched.
    /// </summary>
    class CORECamera
    {
        public bool active;
        public string FoV;
        public string NearPlane;
        public string FarPlane;
    }

    class Converter
    {
        /// <summary>
        /// Preallocated object slots; entries 0 to objectCount-1 are complete, and the slot at
        /// objectCount is the one being filled while a block is read.
        /// </summary>
        COREObject[] objectList;
        int objectCount;
        CORECamera CameraSettings;

        /// <summary>
        /// When set, HelperTransform reorders axes, negates the source z and converts rotation from
        /// a four-part quaternion; otherwise values keep their order and use a simpler rotation
        /// conversion.
        /// </summary>
        public bool bFix;
        /// <summary>
        /// Each ConvertTo method sets exactly one of these mode flags before reading, because
        /// HelperTransform and GenerateObjectText branch on isRoom and isShell during the run.
        /// </summary>
        public bool isLevel;
        public bool isRoom;
        public bool isShell;


        /// <summary>
        /// Lua comment line placed in every generated header.
        /// </summary>
        string versionNumber = "--Version: 3.3\n";

        /// <summary>
        /// Creates all 100000 slots up front so the readers can assign fields of
        /// objectList[objectCount] directly; a file with more objects than that would index past
        /// the array.
        /// </summary>
        public Converter()
        {
            int max = 100000;
            objectList = new COREObject[max];
            for (int i = 0; i < max; ++i)
            {
                objectList[i] = new COREObject();
            }
            objectCount = 0;

            CameraSettings = new CORECamera();
        }

        /// <summary>
        /// Writes a level script whose header takes layer and restart from the script arguments and
        /// calls SetGFX and SetPHY on the layer, followed by the object text in level order.
        /// </summary>
        public void ConvertToLevel(string zeroFilePath, string saveFilePath)
        {
            isLevel = true;
            isRoom = false;
            isShell = false;

            IEnumerable<string> file = File.ReadLines(zeroFilePath);

            string result = "--Created by Zero To LUA converter\n";
            result += versionNumber;
            result += "--Created by Robin Example for Team Quill\n";
            result += "--Email: robin.example@mail.example\n\n";

            result += "local spawn = require \"spawn\"\n";
            result += "local layer, restart = ...\n";
            result += "layer:SetGFX(true)\n";
            result += "layer:SetPHY(true)\n";
            result += "local world\n";

            // current lags one line behind the enumerator: a marker is matched only after MoveNext
            // has already stepped onto the line after it, so each reader starts from that
            // following line. After a reader returns, current becomes the line where it stopped.
            IEnumerator<string> iter = file.GetEnumerator();
            // Taken before the first MoveNext, so the first pass checks no file line; matching
            // against file lines starts on the second pass.
            string current = iter.Current;
            while (iter.MoveNext())
            {
                if (current == "ArchetypeInstance =")
                {
                    ReadArchetypeInstance(iter);
                }
                else if (current == "Cog =")
                {
                    ReadCog(iter);
                }
                
                // A reader may have run the enumerator to the end of the file; the loop stops here
                // rather than trimming a null line.
                if(iter.Current == null)
                {
                    break;
                }

                current = iter.Current.Trim();
            }

            //Start of Object Creation
            result += GenerateObjectText();

            // Overwrites any existing file at the save path.
            File.WriteAllText(saveFilePath, result);
        }

        /// <summary>
        /// Writes a room script whose header reads PosX, PosY and a RoomID string from the
        /// manager's data; room-mode transforms add PosX and PosY to each position, so those locals
        /// must stay in the header.
        /// </summary>
        public void ConvertToRoom(string zeroFilePath, string saveFilePath)
        {
            isLevel = false;
            isRoom = true;
            isShell = false;

            IEnumerable<string> file = File.ReadLines(zeroFilePath);

            string result = "--Created by Zero To ROOM converter\n";
            result += versionNumber;
            result += "--Created by Robin Example and edited by Sam Sample for Team Quill\n";
            result += "--Email: robin.example@mail.example\n\n";

            result += "local spawn = require \"spawn\"\n";
            result += "local layer = ...\n\n";
            result += "local Manager = Msg.GetManager()\n";
            result += "local data = Manager.Data\n\n";
            result += "local PosX = data.PosXY[1]\n";
            result += "local PosY = data.PosXY[2]\n\n";
            result += "local RoomID = tostring(data.RoomXY[1]) .. tostring(data.RoomXY[2])\n";
            result += "local world\n";
            // No newline follows this line; GenerateObjectText begins with one.
            result += "--Creating room objects";

            IEnumerator<string> iter = file.GetEnumerator();
            string current = iter.Current;
            while (iter.MoveNext())
            {
                if (current == "ArchetypeInstance =")
                {
                    ReadArchetypeInstance(iter);
                }
                else if (current == "Cog =")
                {
                    ReadCog(iter);
                }

                if (iter.Current == null)
                {
                    break;
                }

                current = iter.Current.Trim();
            }

            //Start of Object Creation
            result += GenerateObjectText();

            File.WriteAllText(saveFilePath, result);
        }

        /// <summary>
        /// Uses the same header as the level script; only the mode flag differs, which makes
        /// GenerateObjectText emit transforms first and an active room-manager roll call at the
        /// end.
        /// </summary>
        public void ConvertToShell(string zeroFilePath, string saveFilePath)
        {
            isLevel = false;
            isRoom = false;
            isShell = true;

            IEnumerable<string> file = File.ReadLines(zeroFilePath);

            string result = "--Created by Zero To LUA converter\n";
            result += versionNumber;
            result += "--Created by Robin Example for Team Quill\n";
            result += "--Email: robin.example@mail.example\n\n";

            result += "local spawn = require \"spawn\"\n";
            result += "local layer, restart = ...\n";
            result += "layer:SetGFX(true)\n";
            result += "layer:SetPHY(true)\n";
            result += "local world\n";

            IEnumerator<string> iter = file.GetEnumerator();
            string current = iter.Current;
            while (iter.MoveNext())
            {
                if (current == "ArchetypeInstance =")
                {
                    ReadArchetypeInstance(iter);
                }
                else if (current == "Cog =")
                {
                    ReadCog(iter);
                }

                if (iter.Current == null)
                {
                    break;
                }

                current = iter.Current.Trim();
            }

            //Start of Object Creation
            result += GenerateObjectText();

            File.WriteAllText(saveFilePath, result);
        }

        /// <summary>
        /// Reads one block until a line that trims to "}," or the end of input, dispatching on
        /// sub-block headers. Each helper moves the enumerator past its own lines, so the loop
        /// resumes after them. The object is counted only when the loop ends normally, and without
        /// a name line the archetype stays "errornoarchetypefound".
        /// </summary>
        void ReadArchetypeInstance(IEnumerator<string> en)
        {
            string curr;
            string arch = "errornoarchetypefound";
            while (en.MoveNext() && en.Current.Trim() != "},")
            {
                if (en.Current.Trim() == "LinkId =")
                {
                    HelperLinkId(en);
                }
                else if (en.Current.Trim() == "Transform =")
                {
                    HelperTransform(en);
                }
                else if (en.Current.Trim() == "Named =")
                {
                    // Camera and EditorCamera names come back empty: the method returns without
                    // counting, so the next block reuses this slot and overwrites whatever was
                    // written into it.
                    if (HelperNamed(en) == "")
                    {
                        return;
                    }
                }
                else if (en.Current.Trim().Length >= 15 && en.Current.Trim().Substring(0,13) == "string Name =")
                {
                    curr = en.Current.Trim();
                    // Keeps everything after a fixed 32-character prefix except the last two
                    // characters; a 40-character line yields characters 32 to 37.
                    curr = curr.Substring(32, curr.Length - 34);
                    arch = curr;
                }
            }

            // Only after this increment does the slot become visible to GenerateObjectText.
            objectList[objectCount].archetype = arch;
            ++objectCount;
        }

        /// <summary>
        /// Same as ReadArchetypeInstance, but it also reads Camera blocks.
        /// </summary>
        void ReadCog(IEnumerator<string> en)
        {
            // Camera values go to the shared CameraSettings, not to the object, and the block
            // still becomes an object unless its name is Camera or EditorCamera.
            string curr, arch = "errornoarchetypefound";

            while (en.MoveNext() && en.Current.Trim() != "},")
            {
                if (en.Current.Trim() == "LinkId =")
                {
                    HelperLinkId(en);
                }
                else if (en.Current.Trim() == "Transform =")
                {
                    HelperTransform(en);
                }
                else if (en.Current.Trim() == "Named =")
                {
                    if (HelperNamed(en) == "")
                    {
                        return;
                    }
                }
                else if (en.Current.Trim() == "Camera =")
                {
                    HelperCamera(en);
                }
                else if (en.Current.Trim().Length >= 15 && en.Current.Trim().Substring(0, 13) == "string Name =")
                {
                    curr = en.Current.Trim();
                    curr = curr.Substring(32, curr.Length - 34);
                    arch = curr;
                    // Steps past the line after the name before the loop's own MoveNext, so that
                    // line is never matched against any header.
                    en.MoveNext();
                }
            }

            objectList[objectCount].archetype = arch;
            ++objectCount;
        }

        /// <summary>
        /// Builds the Lua object section from slots 0 to objectCount-1. Each key is the object's
        /// name plus its index, so two objects named Crate at indexes 3 and 7 become Objects.Crate3
        /// and Objects.Crate7. Shell mode emits transforms, then archetypes and an active roll
        /// call. Room mode emits transforms, archetypes, transforms again and a commented-out roll
        /// call. Level mode emits archetypes, then transforms, then the commented block.
        /// </summary>
        string GenerateObjectText()
        {
            string result = "";

            result += '\n';
            result += "--Creating objects";
            result += '\n';
            result += "local Objects = {}";
            result += '\n';

            for (int i = 0; i < objectCount; ++i)
            {
                // AddPermObject receives the bare name, while the table key adds the index to keep
                // keys distinct.
                result += ("Objects." + objectList[i].objectName+i+" = layer:AddPermObject(\"" + objectList[i].objectName + "\")\n");
            }

            if (isShell)
            {
                result += '\n';

                for (int i = 0; i < objectCount; ++i)
                {
                    result += "--Modifications for object: " + objectList[i].objectName + i + '\n';
                    // world is reused for every object and holds the World component just added,
                    // which the next three calls configure.
                    result += "world = Objects." + objectList[i].objectName + i + ":AddComp(Comp.World)\n";
                    result += "world:SetTransAll(" + objectList[i].trans + ")\n";
                    result += "world:SetScaleAll(" + objectList[i].scale + ")\n";
                    result += "world:SetRotAll(" + objectList[i].rot + ")\n\n";
                }

                result += '\n';

                result += "--Adding Achetypes to objects";
                result += '\n';
                for (int i = 0; i < objectCount; ++i)
                {
                result += "Msg.AddArchetype(Objects." + objectList[i].objectName + i + ", \"" + objectList[i].archetype + "\")\n";
                }

                result += '\n';
                result += "local RM = Msg.GetRoomManager()\n";
                result += "RM:RollCall()";
            }
            else if(isRoom)
            {
                result += '\n';

                for (int i = 0; i < objectCount; ++i)
                {
                    result += "--Modifications for object: " + objectList[i].objectName + i + '\n';
                    result += "world = Objects." + objectList[i].objectName + i + ":AddComp(Comp.World)\n";
                    result += "world:SetTransAll(" + objectList[i].trans + ")\n";
                    result += "world:SetScaleAll(" + objectList[i].scale + ")\n";
                    result += "world:SetRotAll(" + objectList[i].rot + ")\n\n";
                }

                result += '\n';

                result += "--Adding Achetypes to objects";
                result += '\n';
                for (int i = 0; i < objectCount; ++i)
                {
                    result += "Msg.AddArchetype(Objects." + objectList[i].objectName + i + ", \"" + objectList[i].archetype + "\")\n";
                }

                result += '\n';

                for (int i = 0; i < objectCount; ++i)
                {
                    result += "--Modifications for object: " + objectList[i].objectName + i + '\n';
                    result += "world = Objects." + objectList[i].objectName + i + ":AddComp(Comp.World)\n";
                    result += "world:SetTransAll(" + objectList[i].trans + ")\n";
                    result += "world:SetScaleAll(" + objectList[i].scale + ")\n";
                    result += "world:SetRotAll(" + objectList[i].rot + ")\n\n";
                }

                result += '\n';

                result += "----Uncomment this block if this level should use the room manager\n";
                result += "--local RM = Msg.GetRoomManager()\n";
                result += "--RM:RollCall()";
            }
            else
            {
                result += '\n';

                result += "--Adding Achetypes to objects";
                result += '\n';
                for (int i = 0; i < objectCount; ++i)
                {
                result += "Msg.AddArchetype(Objects." + objectList[i].objectName + i + ", \"" + objectList[i].archetype + "\")\n";
                }

                result += '\n';

                for (int i = 0; i < objectCount; ++i)
                {
                    result += "--Modifications for object: " + objectList[i].objectName + i + '\n';
                    result += "world = Objects." + objectList[i].objectName + i + ":AddComp(Comp.World)\n";
                    result += "world:SetTransAll(" + objectList[i].trans + ")\n";
                    result += "world:SetScaleAll(" + objectList[i].scale + ")\n";
                    result += "world:SetRotAll(" + objectList[i].rot + ")\n\n";
                }

                result += '\n';
                result += "----Uncomment this block if this level should use the room manager\n";
                result += "--local RM = Msg.GetRoomManager()\n";
                result += "--RM:RollCall()";
            }

            // Trailing newline ends the last emitted line.
            result += '\n';

            return result;
        }

        /// <summary>
        /// Moves two lines down to the id line, strips 10 leading and 2 trailing characters and
        /// returns the rest; the final MoveNext leaves the enumerator one line further on, so the
        /// caller's next MoveNext lands after it.
        /// </summary>
        string HelperLinkId(IEnumerator<string> en)
        {
            string result = "";
            en.MoveNext();
            en.MoveNext();
            result = en.Current.Trim();
            result = result.Substring(10, result.Length - 12);

            en.MoveNext(); //move down to catch Named

            return result;
        }

        /// <summary>
        /// Reads the name two lines below the header, dropping 15 leading and 2 trailing
        /// characters, stores it in the current slot and returns it; Camera and EditorCamera return
        /// empty without storing, which tells the caller to abandon the block.
        /// </summary>
        string HelperNamed(IEnumerator<string> en)
        {
            string result = "";
            en.MoveNext();
            en.MoveNext();

            result = en.Current.Trim();
            result = result.Substring(15, result.Length - 17);
            en.MoveNext();

            if (result == "Camera" || result == "EditorCamera")
            {
                return "";
            }
            else
            {
                objectList[objectCount].objectName = result;
            }

            return result;
        }

        /// <summary>
        /// Reads the position, scale and rotation lines that follow the header, writes Lua-ready
        /// text into the current slot and returns the three parts joined by '#'. Each line drops a
        /// fixed prefix (20, 14 and 17 characters) and its last two characters before the
        /// comma-separated numbers are parsed with the invariant culture, so '.' is always the
        /// decimal separator on input and output.
        /// </summary>
        string HelperTransform(IEnumerator<string> en)
        {
            if ( this.bFix )
            {
                //NEW_USE
                string result = "", buffer = "";

                en.MoveNext();
                en.MoveNext();
                buffer = en.Current.Trim();
                buffer = buffer.Substring(20, buffer.Length - 22);

                string[] pos = buffer.Split(',');

                double xb = Convert.ToDouble(pos[0], CultureInfo.InvariantCulture);
                double yb = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture);
                // The source z is negated and the output order is x, z, y, so position 1, 2, 3
                // becomes "1, -3, 2".
                double zb = (Convert.ToDouble(pos[2], CultureInfo.InvariantCulture) * (-1.0f));

                if(isRoom)
                {
                // PosX and PosY are locals from the room header; here they offset the first two
                // output values, x and the negated z.
                buffer = ((xb).ToString(CultureInfo.InvariantCulture) + " + PosX, " + (zb).ToString(CultureInfo.InvariantCulture) + " + PosY, " + (yb).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                buffer = ((xb).ToString(CultureInfo.InvariantCulture) + ", " + (zb).ToString(CultureInfo.InvariantCulture) + ", " + (yb).ToString(CultureInfo.InvariantCulture));
                }

                result += buffer + "#";
                objectList[objectCount].trans = buffer;

                en.MoveNext();
                buffer = "";
                buffer = en.Current.Trim();
                buffer = buffer.Substring(14, buffer.Length - 16);
                string[] scale = buffer.Split(',');

                double xc = Convert.ToDouble(scale[0], CultureInfo.InvariantCulture);
                double yc = Convert.ToDouble(scale[1], CultureInfo.InvariantCulture);
                double zc = Convert.ToDouble(scale[2], CultureInfo.InvariantCulture);

                // Scale is reordered like position but without negation: 1, 2, 3 becomes "1, 3,
                // 2".
                buffer = (xc.ToString(CultureInfo.InvariantCulture) + ", " + zc.ToString(CultureInfo.InvariantCulture) + ", " + yc.ToString(CultureInfo.InvariantCulture));

                result += buffer + "#";
                objectList[objectCount].scale = buffer;

                en.MoveNext();
                buffer = "";
                buffer = en.Current.Trim();
                // The rotation line holds four components, read here as w, x, y, z.
                buffer = buffer.Substring(17, buffer.Length - 19);
                string[] rot = buffer.Split(',');
                double w = Convert.ToDouble(rot[0], CultureInfo.InvariantCulture);
                double x = Convert.ToDouble(rot[1], CultureInfo.InvariantCulture);
                double y = Convert.ToDouble(rot[2], CultureInfo.InvariantCulture);
                double z = Convert.ToDouble(rot[3], CultureInfo.InvariantCulture);

                // Turns the quaternion into a heading and a pitch; using lengthSquared lets the
                // test and the pitch formula work on unnormalized input.
                double sqw = w * w;
                double sqx = x * x;
                double sqy = y * y;
                double sqz = z * z;

                double lengthSquared = sqx + sqy + sqz + sqw;
                double singularityTest = x * y + z * w;

                double FinalHeading;
                double pitch;

                // Near a pole the general formulas are unstable, so heading comes from x and w
                // alone and pitch is pinned at plus or minus pi/2; for w = z = 0.7071 and x = y =
                // 0 the test is 0.5, above 0.499, giving heading 0 and pitch pi/2.
                if ( singularityTest > 0.499 * lengthSquared )
                {
                    FinalHeading = 2.0 * Math.Atan2( x, w );
                    pitch = Math.PI / 2.0;
                }
                else if ( singularityTest < -0.499 * lengthSquared )
                {
                    FinalHeading = -2.0 * Math.Atan2( x, w );
                    pitch = -Math.PI / 2.0;
                }
                else
                {
                    // For w = y = 0.7071 and x = z = 0 the test is 0, heading is Atan2(1, 0) =
                    // pi/2 and pitch is 0, so the output starts "0, 0, 1.5707".
                    FinalHeading = Math.Atan2( 2.0 * y * w - 2.0 * x * z, sqx - sqy - sqz + sqw ); 
                    pitch = Math.Asin( 2.0 * singularityTest / lengthSquared );
                }

                // Output order is pitch, a fixed 0, then heading; any roll in the quaternion is
                // not carried over.
                result += ((pitch).ToString(CultureInfo.InvariantCulture) + ", 0, " + (FinalHeading).ToString(CultureInfo.InvariantCulture));
                objectList[objectCount].rot = ((pitch).ToString(CultureInfo.InvariantCulture) + ", 0, " + (FinalHeading).ToString(CultureInfo.InvariantCulture));
                en.MoveNext();

                return result;
            }
            else
            {
                //NORMAL
                string result = "", buffer = "";

                en.MoveNext();
                en.MoveNext();
                buffer = en.Current.Trim();
                buffer = buffer.Substring(20, buffer.Length - 22);

                string[] pos = buffer.Split(',');

                double xb = Convert.ToDouble(pos[0], CultureInfo.InvariantCulture);
                double yb = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture);
                double zb = Convert.ToDouble(pos[2], CultureInfo.InvariantCulture);

                if(isRoom)
                {
                // Position keeps the source order here, with PosX and PosY added to x and y for
                // rooms.
                buffer = ((xb).ToString(CultureInfo.InvariantCulture) + " + PosX, " + (yb).ToString(CultureInfo.InvariantCulture) + " + PosY, " + (zb).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                buffer = ((xb).ToString(CultureInfo.InvariantCulture) + ", " + (yb).ToString(CultureInfo.InvariantCulture) + ", " + (zb).ToString(CultureInfo.InvariantCulture));
                }

                result += buffer + "#";
                objectList[objectCount].trans = buffer;

                en.MoveNext();
                buffer = "";
                buffer = en.Current.Trim();
                buffer = buffer.Substring(14, buffer.Length - 16);
                result += buffer + "#";
                // Scale text is copied as written, without parsing.
                objectList[objectCount].scale = buffer;

                en.MoveNext();
                buffer = "";
                buffer = en.Current.Trim();
                buffer = buffer.Substring(17, buffer.Length - 19);
                string[] rot = buffer.Split(',');
                // Each of the first three rotation numbers becomes 2 * asin(value), so 0.7071
                // gives about 1.5708; any fourth number is ignored.
                double xRot = Math.Asin(Convert.ToDouble(rot[0], CultureInfo.InvariantCulture) ) * 2;
                double yRot = Math.Asin(Convert.ToDouble(rot[1], CultureInfo.InvariantCulture)) * 2;
                double zRot = Math.Asin(Convert.ToDouble(rot[2], CultureInfo.InvariantCulture)) * 2;

                // The assignment inside the append both extends result and sets buffer, which is
                // then stored in the slot.
                result += (buffer = (xRot).ToString(CultureInfo.InvariantCulture) + ", " + (yRot).ToString(CultureInfo.InvariantCulture) + ", " + (zRot).ToString(CultureInfo.InvariantCulture));
                objectList[objectCount].rot = buffer;

                en.MoveNext();

                return result;
            }
        }

        /// <summary>
        /// Skips five lines to the field-of-view line and keeps it minus 20 leading and 2 trailing
        /// characters, then takes the next line as the near plane minus 18 and 2; the last three
        /// moves step past the remaining camera lines so the caller resumes after them.
        /// </summary>
        void HelperCamera(IEnumerator<string> en)
        {
            en.MoveNext();
            en.MoveNext();
            en.MoveNext();
            en.MoveNext();
            en.MoveNext();
            CameraSettings.FoV = en.Current.Trim();
            CameraSettings.FoV = CameraSettings.FoV.Substring(20, CameraSettings.FoV.Length - 22);

            en.MoveNext();
            CameraSettings.NearPlane = en.Current.Trim();
            CameraSettings.NearPlane = CameraSettings.NearPlane.Substring(18, CameraSettings.NearPlane.Length - 20);

            en.MoveNext();//FarPlane
            en.MoveNext();//Orthographic
            en.MoveNext();//OrthographicSize

            // Marks that a camera block was read; the settings belong to the whole converter, so a
            // later camera block overwrites earlier values.
            CameraSettings.active = true;
        }
    }

}
