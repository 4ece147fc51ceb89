/*
 * Tests the Converter's level, room and shell script output end to end. Obj builds text blocks in
 * the Zero layout, and Convert wraps them in a Level block and writes them to a temporary file. It
 * then runs one Converter method against that file under a decimal-comma culture and returns the
 * Lua text. Each test checks exact lines, their order and which objects are skipped.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace ZeroToLua.Tests
{
    public class ConverterTests
    {
        // One object in the Zero data layout that the readers expect. kind is "Cog" or
        // "ArchetypeInstance"; a null archetype leaves out the name line. tail goes last in the block.
        static string Obj(string kind, string name, string archetype, string pos = "1, 2, 3",
            string scale = "1, 1, 1", string rot = "0, 0, 0, 1", string tail = "")
        {
            string t = "\t";
            // Tab depth matters: object blocks sit one tab in and their fields two, matching the
            // nesting inside the Level block that Convert adds.
            string s = t + kind + " = \n" + t + "{\n";
            if (archetype != null && kind == "ArchetypeInstance")
            {
                // An ArchetypeInstance carries its archetype name as its first field, before
                // LinkId.
                s += t + t + "string Name = \"5275aa4d802dd6dc:" + archetype + "\",\n";
            }
            s += t + t + "LinkId = \n" + t + t + "{\n" + t + t + t + "uint Id = 1,\n" + t + t + "},\n";
            s += t + t + "Named = \n" + t + t + "{\n" + t + t + t + "string Name = \"" + name + "\",\n" + t + t + "},\n";
            s += t + t + "Transform = \n" + t + t + "{\n";
            s += t + t + t + "Vec3 Translation = [" + pos + "],\n";
            s += t + t + t + "Vec3 Scale = [" + scale + "],\n";
            s += t + t + t + "Quat Rotation = [" + rot + "],\n" + t + t + "},\n";
            // A Cog instead names its archetype in a nested Archetype block after Transform, so
            // the readers must handle both placements.
            if (archetype != null && kind == "Cog")
            {
                s += t + t + "Archetype = \n" + t + t + "{\n";
                s += t + t + t + "string Name = \"5275aa4d802dd6dc:" + archetype + "\",\n" + t + t + "},\n";
            }
            return s + tail + t + "},\n";
        }

        // Runs one conversion the way MainWindow.btnConvert_V2 does, on a machine whose locale
        // writes decimal commas, and returns the script.
        static string Convert(Action<Converter, string, string> job, bool fix, params string[] objects)
        {
            string input = Path.GetTempFileName();
            string output = Path.GetTempFileName();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so a clone is needed before its separators can be
            // changed.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            // Making "." the group separator means any number formatted with the current culture
            // would come out wrong, so passing asserts show the output ignores it.
            comma.NumberFormat.NumberGroupSeparator = ".";
            try
            {
                CultureInfo.CurrentCulture = comma;
                File.WriteAllText(input, "Level = \n{\n" + string.Concat(objects) + "}\n");
                Converter converter = new Converter();
                converter.bFix = fix;
                job(converter, input, output);
                return File.ReadAllText(output);
            }
            finally
            {
                // Restoring the culture and deleting both temp files runs even when the job
                // throws, so later tests see the original culture.
                CultureInfo.CurrentCulture = culture;
                File.Delete(input);
                File.Delete(output);
            }
        }

        [Fact]
        public void LevelWritesObjectsArchetypesThenTransforms()
        {
            // The Model block passed as tail sits after Transform; Tree1 still being written shows
            // the extra component does not stop the object being read.
            string lua = Convert((c, i, o) => c.ConvertToLevel(i, o), false,
                Obj("Cog", "Floor", "Rock", rot: "0.5, 0, 0, 0.866025"),
                Obj("ArchetypeInstance", "Tree", "Oak", pos: "4.5, 5, 6", tail: "\t\tModel = \n\t\t{\n\t\t},\n"));

            Assert.StartsWith("--Created by Zero To LUA converter\n--Version: 3.3\n", lua);
            Assert.Contains("Objects.Floor0 = layer:AddPermObject(\"Floor\")\n", lua);
            Assert.Contains("Objects.Tree1 = layer:AddPermObject(\"Tree\")\n", lua);
            Assert.Contains("Msg.AddArchetype(Objects.Floor0, \"Rock\")\n", lua);
            Assert.Contains("Msg.AddArchetype(Objects.Tree1, \"Oak\")\n", lua);
            // Quaternion (0.5, 0, 0, 0.866025) gives an angle of 2·asin(0.5) = π/3 ≈
            // 1.0471975511965979, which lands on the first SetRotAll argument with a dot, not a
            // comma.
            Assert.Contains("world = Objects.Floor0:AddComp(Comp.World)\nworld:SetTransAll(1, 2, 3)\n"
                + "world:SetScaleAll(1, 1, 1)\nworld:SetRotAll(1.0471975511965979, 0, 0)\n", lua);
            Assert.Contains("world:SetTransAll(4.5, 5, 6)\n", lua);
            // In a level, the first archetype line comes before the first transform line.
            Assert.True(lua.IndexOf("Msg.AddArchetype") < lua.IndexOf("world:SetTransAll"));
            Assert.Contains("\n--local RM = Msg.GetRoomManager()\n--RM:RollCall()\n", lua);
        }

        [Fact]
        public void RoomOffsetsPositionsByRoomPosition()
        {
            string lua = Convert((c, i, o) => c.ConvertToRoom(i, o), false,
                Obj("Cog", "Wall", "Brick"), Obj("ArchetypeInstance", "Door", "Gate", pos: "7, 8, 9"));

            Assert.StartsWith("--Created by Zero To ROOM converter\n", lua);
            Assert.Contains("local PosX = data.PosXY[1]\nlocal PosY = data.PosXY[2]\n", lua);
            Assert.Contains("local RoomID = tostring(data.RoomXY[1]) .. tostring(data.RoomXY[2])\n", lua);
            // Only X and Y get the room offset; Z is written as read.
            Assert.Contains("world:SetTransAll(1 + PosX, 2 + PosY, 3)\n", lua);
            Assert.Contains("world:SetTransAll(7 + PosX, 8 + PosY, 9)\n", lua);
            Assert.Contains("Msg.AddArchetype(Objects.Door1, \"Gate\")\n", lua);
        }

        [Fact]
        public void ShellWritesTransformsBeforeArchetypesAndCallsRoomManager()
        {
            string lua = Convert((c, i, o) => c.ConvertToShell(i, o), false,
                Obj("Cog", "Hull", "Shell"), Obj("ArchetypeInstance", "Hatch", "Lid"));

            Assert.Contains("Objects.Hull0 = layer:AddPermObject(\"Hull\")\n", lua);
            Assert.Contains("Msg.AddArchetype(Objects.Hatch1, \"Lid\")\n", lua);
            // A shell reverses the level order, writing transforms before archetypes.
            Assert.True(lua.IndexOf("world:SetTransAll") < lua.IndexOf("Msg.AddArchetype"));
            Assert.Contains("\nlocal RM = Msg.GetRoomManager()\nRM:RollCall()\n", lua);
            Assert.DoesNotContain("--RM:RollCall()", lua);
        }

        [Fact]
        public void AxisFixSwapsAxesAndConvertsRotation()
        {
            string lua = Convert((c, i, o) => c.ConvertToLevel(i, o), true,
                Obj("Cog", "Floor", "Rock", scale: "1, 2, 3", rot: "0.5, 0, 0, 0.866025"),
                Obj("ArchetypeInstance", "Tree", "Oak", pos: "4, 5, 6"));

            // With bFix on, translation (1, 2, 3) becomes (1, -3, 2): Y takes the negated Z and Z
            // takes Y. Scale (1, 2, 3) becomes (1, 3, 2), swapped with no sign change.
            Assert.Contains("world:SetTransAll(1, -3, 2)\nworld:SetScaleAll(1, 3, 2)\n", lua);
            Assert.Contains("world:SetTransAll(4, -6, 5)\n", lua);
            string rot = lua.Substring(lua.IndexOf("world:SetRotAll(") + 16);
            Assert.Equal(1.0472, double.Parse(rot.Substring(0, rot.IndexOf(','))), 4);
        }

        [Fact]
        public void CamerasAreLeftOut()
        {
            string lua = Convert((c, i, o) => c.ConvertToLevel(i, o), false,
                Obj("Cog", "Camera", null), Obj("Cog", "Floor", "Rock"),
                Obj("ArchetypeInstance", "EditorCamera", "Cam"), Obj("ArchetypeInstance", "Tree", "Oak"));

            // The index suffix counts written objects only. Floor is 0 and Tree is 1 even though a
            // camera comes before each of them in the input.
            Assert.Contains("Objects.Floor0 = layer:AddPermObject(\"Floor\")\n", lua);
            Assert.Contains("Objects.Tree1 = layer:AddPermObject(\"Tree\")\n", lua);
            Assert.DoesNotContain("Camera", lua);
        }

        [Fact]
        public void ObjectWithoutArchetypeGetsPlaceholder()
        {
            string lua = Convert((c, i, o) => c.ConvertToLevel(i, o), false,
                Obj("Cog", "Floor", null), Obj("ArchetypeInstance", "Tree", null));

            // A missing archetype in either layout yields the same placeholder name rather than
            // dropping the AddArchetype line.
            Assert.Contains("Msg.AddArchetype(Objects.Floor0, \"errornoarchetypefound\")\n", lua);
            Assert.Contains("Msg.AddArchetype(Objects.Tree1, \"errornoarchetypefound\")\n", lua);
        }
    }
}
