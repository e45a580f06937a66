/*
 * Demonstrates a viewer plugin built on the host's MainPlugin events and BasicWrapper calls. Init
 * wires up a floater, chat packet filters in both directions, two named commands, a toolbar
 * button, and region-feature and shutdown handlers, and everything afterwards runs from those
 * callbacks. Controls that the host reports through OnAddControl are matched by id or name and
 * stored in fields that later handlers read, so those handlers depend on the matching control
 * having been registered first. Chat is produced by building OpenMetaverse packets and passing
 * their bytes either out as viewer chat or in as simulator chat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MonoMainPlugin;
using OpenMetaverse.Packets;
using OpenMetaverse;
using OpenMetaverse.StructuredData;

namespace TestPlugin
{
    /// <summary>
    /// Subscribes to OnAddControl when constructed, and until the control with the matching id
    /// arrives, mTestSlider is only a placeholder MonoControl.
    /// </summary>
    class TestFloater : Floater
    {
        public MonoControl mTestSlider;

        public TestFloater() : base("mono_demo_floater", "floater_mono_demo.xml") 
        {
            MainPlugin.OnAddControl += MainPlugin_OnAddControl;
            mTestSlider = new MonoControl();
        }

        private void MainPlugin_OnAddControl(MonoControl control)
        {
            if(control.mID == "772f03e5-4596-4cc9-be6a-4b7e7c489f4b")
            {
                // The handler is created before the field is reassigned, so it targets the
                // placeholder from the constructor, the object that holds the OnControlEvent
                // subscription made in TestPlugin.Init, and that handler is then attached to the
                // host's real control.
                MonoControl.ControlCallback handler = new MonoControl.ControlCallback(mTestSlider.OnControlCallback);

                mTestSlider = control;
                mTestSlider.OnControlEvent += handler;

            }
        }
    }
    public class TestPlugin : IMonoPlugin
    {
        private MonoControl mLineEditor;

        private TestFloater mTestFloater;
        private CommandToybox mCommandToybox;

        private bool mMonoButtonVisible;

        public void Init()
        {
            // The floater must exist before the next line subscribes to its placeholder slider.
            mTestFloater = new TestFloater();
            mTestFloater.mTestSlider.OnControlEvent += MTestSlider_OnControlEvent;
            MainPlugin.AddDelegate(PacketType.ChatFromSimulator, TestChatDelegate);
            MainPlugin.AddOutDelegate(PacketType.ChatFromViewer, TestOutChatDelegate);
            MainPlugin.OnCommand += MainPlugin_OnCommand;
            UIWrapper.RegisterCommandHandler("Mono.DemoSetValue");
            UIWrapper.RegisterCommandHandler("Mono.DemoGetValue");

            MainPlugin.OnAddControl += OnAddControl;
            mCommandToybox = new CommandToybox();
            mCommandToybox.AddCommandButton("Mono test", "mono_tool_icon", "A simple mono test", "Mono test", OnCommandButtonTest);

            MainPlugin.OnRegionFeatures += MainPlugin_OnRegionFeatures;
            MainPlugin.OnShutdown += MainPlugin_OnShutdown;
        }

        private void MTestSlider_OnControlEvent(string value)
        {
            // Logs the slider's stored mValue cast to string rather than the value argument the
            // event passes in.
            BasicWrapper.DebugOutput("Test slider value:" + (string)mTestFloater.mTestSlider.mValue);
        }

        private void MainPlugin_OnShutdown()
        {
            BasicWrapper.DebugOutput("Shutting down " + GetName());
            mTestFloater.Close();
        }


        void MainPlugin_OnRegionFeatures(byte[] features)
        {
            // The features arrive as binary LLSD whose root is cast to a map, and each top-level
            // key is logged with its value.
            OSDMap l_osd = (OSDMap)OSDParser.DeserializeLLSDBinary(features);

            BasicWrapper.DebugOutput("-------------REGION FEATURES-----------");
            foreach (KeyValuePair<string, OSD> item in l_osd)
            {
                BasicWrapper.DebugOutput(item.Key + ":" + item.Value.ToString());

            }
            BasicWrapper.DebugOutput("-------------END-----------");

            // Runs on every region-features event and places the button at position 0 of the
            // default toolbar.
            mCommandToybox.AddCommandButtonToToolbar("Mono test", Toolbars.TOOLBAR_3P_DEFAULT, 0);
            mMonoButtonVisible = true;
        }

        public void OnCommandButtonTest(OSD data)
        {
            // Sends "Command test" as outgoing chat on channel 0 with Type 1, stamped with the
            // current agent and session ids.
            ChatFromViewerPacket l_cp = new ChatFromViewerPacket();
            l_cp.AgentData.AgentID = MainPlugin.clientID;
            l_cp.AgentData.SessionID = MainPlugin.sessionID;

            l_cp.ChatData.Channel = 0;
            l_cp.ChatData.Message = Encoding.UTF8.GetBytes("Command test");
            l_cp.ChatData.Type = 1;
            BasicWrapper.InjectMonoMessage(l_cp.ToBytes());
        }

        private void MainPlugin_OnCommand(string name, OSD data)
        {
            if (name == "Mono.DemoSetValue")
            {
                // SetValue stores 10.0 as a real, so a following GetValue sends "Control <slider
                // name> value:10", because AsReal reads the value back and ToString formats it.
                mTestFloater.mTestSlider.mValue = OSD.FromReal(10.0);
                
            }
            if (name == "Mono.DemoGetValue")
            {
               
                OSD l_test_osd = mTestFloater.mTestSlider.mValue;
               
                ChatFromViewerPacket l_cp = new ChatFromViewerPacket();
                l_cp.AgentData.AgentID = MainPlugin.clientID;
                l_cp.AgentData.SessionID = MainPlugin.sessionID;

                l_cp.ChatData.Channel = 0;
                l_cp.ChatData.Message = Encoding.UTF8.GetBytes("Control " + mTestFloater.mTestSlider.mName + " value:" + l_test_osd.AsReal().ToString());
                l_cp.ChatData.Type = 1;
                BasicWrapper.InjectMonoMessage(l_cp.ToBytes());

                
            }
        }

        public String GetName()
        {
            return "TestPlugin";
        }

        public void Run()
        {
            
            BasicWrapper.DebugOutput("Hello world");
            // Each Run call toggles the floater: it shows the floater when hidden and closes it
            // when visible.
            if (!mTestFloater.mVisible)
            {
                mTestFloater.Show();
            }
            else
            {
                mTestFloater.Close();
            }
        }


        public void OnAddControl(MonoControl control)
        {
            BasicWrapper.DebugOutput("Registering control:" + control.mName + ",type:" + control.mType);

            // Controls are matched by name. The toggle control gets an event handler, and the text
            // value control is only kept for Control_OnControlEvent to read.
            if(control.mName == "test_mono_control")
            {
                control.OnControlEvent += Control_OnControlEvent;

            }
            if(control.mName == "test_control_value")
            {
                mLineEditor = control;
            }
        }

        private void Control_OnControlEvent(string value)
        {
            // This assumes the control named test_control_value has already been registered, so
            // that mLineEditor is set. Each event flips its visibility.
            if (mLineEditor.mVisible)
            {
                mLineEditor.mVisible = false;
            }
            else
            {
                mLineEditor.mVisible = true;
            }

            // Builds a simulator-style chat packet with zero position and zero owner and source
            // ids, then injects it as incoming traffic so the viewer shows it as received chat.
            ChatFromSimulatorPacket l_cp = new ChatFromSimulatorPacket();
            l_cp.ChatData.Message = Encoding.UTF8.GetBytes("Hello world! Control value:" + mLineEditor.mValue.AsString());
            l_cp.ChatData.FromName = Encoding.UTF8.GetBytes(GetName());
            l_cp.ChatData.ChatType = 8;
            l_cp.ChatData.Position = new OpenMetaverse.Vector3(0.0f, 0.0f, 0.0f);
            l_cp.ChatData.OwnerID = OpenMetaverse.UUID.Zero;
            l_cp.ChatData.SourceID = OpenMetaverse.UUID.Zero;
            l_cp.ChatData.Audible = 1;
            l_cp.ChatData.SourceType = 2;
            BasicWrapper.InjectIncomingMessage(l_cp.ToBytes());
        }


        public bool TestChatDelegate(Packet p)
        {
            ChatFromSimulatorPacket l_chat_packet = (ChatFromSimulatorPacket)p;
            string l_message = Encoding.UTF8.GetString(l_chat_packet.ChatData.Message);
            BasicWrapper.DebugOutput("Chat from simulator:" + l_message);

            // The toolbar check runs first, so a message that contains both markers is handled as
            // a toolbar toggle. While hidden, the button is re-added to the gesture toolbar, not
            // the default one.
            if (l_message.Contains("@toolbars_test"))
            {

                if (mMonoButtonVisible)
                {
                    mCommandToybox.RemoveToolbarButton("Mono test");
                    mMonoButtonVisible = false;
                }
                else
                {
                    mCommandToybox.AddCommandButtonToToolbar("Mono test", Toolbars.TOOLBAR_GESTURE, 0);
                    mMonoButtonVisible = true;
                }
                return false;

            }

            if (l_message.Contains("test mono in"))
            {
                BasicWrapper.DebugOutput("Skipping chat");
                // Both matched cases return false, and this is the path logged as skipping chat.
                // Every other message returns true.
                return false;

            }
            return true;
        }


        public bool TestOutChatDelegate(Packet p)
        {
            ChatFromViewerPacket l_chat_packet = (ChatFromViewerPacket)p;
            string l_message = Encoding.UTF8.GetString(l_chat_packet.ChatData.Message);
            BasicWrapper.DebugOutput("Chat from viewer:" + l_message);
             // Any message containing "test mono" causes two extra chat packets to be queued with
             // Type 2.
             if (l_message.Contains("test mono"))
            {
               
                BasicWrapper.DebugOutput("Replacing...");
                ChatFromViewerPacket l_new_packet = new ChatFromViewerPacket();
                l_new_packet.AgentData.AgentID = MainPlugin.clientID;
                l_new_packet.AgentData.SessionID = MainPlugin.sessionID;

                l_new_packet.ChatData.Channel = 0;
                l_new_packet.ChatData.Message = Encoding.UTF8.GetBytes("Wrong words, sending another");
                l_new_packet.ChatData.Type = 2;

                BasicWrapper.QueueMonoMessage(l_new_packet.ToBytes(), false);

                // The same packet object is reused and only Message changes, so the second queued
                // packet differs from the first in its text alone.
                l_new_packet.ChatData.Message = Encoding.UTF8.GetBytes("...and another one");
                BasicWrapper.QueueMonoMessage(l_new_packet.ToBytes(), false);

                // Returns true whether or not the replacement messages were queued.
                return true;
                

            }
            return true;
        }
    }
}
