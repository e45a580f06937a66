// Stands in for the virtual-world viewer that hosts MonoMainPlugin. It embeds Mono, provides every
// internal call of BasicWrapper, UIWrapper, CameraWrapper and SystemWrapper with its state kept in
// memory, loads the plugins through MainPlugin and turns typed commands into MainPlugin's events.
// Each line it prints is what a user of the viewer would see.
#include <mono/jit/jit.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/mono-config.h>
#include <mono/metadata/object.h>
#include <algorithm>
#include <cctype>
#include <charconv>
#include <climits>
#include <cstring>
#include <fstream>
#include <iostream>
#include <map>
#include <set>
#include <sstream>
#include <string>
#include <unistd.h>

static const char* CLIENT_ID = "5f1c9d3e-0b2a-4c7e-9a61-3d8e2f4b7a10";
static const char* SESSION_ID = "c2a7e4f0-6d3b-4f19-8e5a-91b0d7c6e321";

struct Control {
	std::string mName, mType, mFloater;
	std::string mValue = "!";	// binary LLSD, undefined until set
	bool mVisible = true;
};
struct Floater {
	std::string mFile;
	bool mShown = false;
};
struct Button {
	std::string mExecute;
	int mToolbar = 0;
};

static MonoDomain* gDomain;
static MonoClass* gMainClass;
static uint32_t gMainHandle;
static std::string gPluginsDir;
static std::map<std::string, Control> gControls;	// by control id
static std::map<std::string, Floater> gFloaters;
static std::map<std::string, Button> gButtons;
static std::set<std::string> gCommands, gEvents, gOutEvents;
static std::map<std::string, std::string> gSettings;
static float gCameraOrigin[3], gCameraPos[3], gCameraFocus[3];
static bool gFocusOnAvatar;

static void show(const std::string& line) {
	std::cout << line << std::endl;
}

template <class T> static std::string num(T value) {
	char buf[32];
	return std::string(buf, std::to_chars(buf, buf + sizeof buf, value).ptr);
}

static std::string text(MonoString* s) {
	if( !s ) return "";
	char* utf8 = mono_string_to_utf8(s);
	std::string result(utf8);
	mono_free(utf8);
	return result;
}

static MonoString* str(const std::string& s) {
	return mono_string_new(gDomain, s.c_str());
}

static std::string bytes(MonoArray* a) {
	return std::string(mono_array_addr(a, char, 0), mono_array_length(a));
}

static MonoArray* byteArray(const std::string& data) {
	MonoArray* a = mono_array_new(gDomain, mono_get_byte_class(), data.size());
	memcpy(mono_array_addr(a, char, 0), data.data(), data.size());
	return a;
}

static MonoArray* floatArray(const float* v) {
	MonoArray* a = mono_array_new(gDomain, mono_get_single_class(), 3);
	memcpy(mono_array_addr(a, float, 0), v, 3 * sizeof(float));
	return a;
}

// Calls a MainPlugin method; an exception that escapes it is printed and gives null.
static MonoObject* call(const char* method, std::initializer_list<void*> args) {
	MonoMethod* m = mono_class_get_method_from_name(gMainClass, method, args.size());
	MonoObject* exc = nullptr;
	MonoObject* result = mono_runtime_invoke(m, mono_gchandle_get_target(gMainHandle),
		const_cast<void**>(args.begin()), &exc);
	if( exc ) {
		mono_print_unhandled_exception(exc);
		return nullptr;
	}
	return result;
}

static void split(const std::string& s, std::string& head, std::string& tail) {
	size_t space = s.find(' ');
	head = s.substr(0, space);
	tail = space == std::string::npos ? "" : s.substr(space + 1);
}

// Binary LLSD and the chat packets' wire form
static std::string bigEndian(const void* p, size_t n) {
	std::string s(static_cast<const char*>(p), n);
	std::reverse(s.begin(), s.end());
	return s;
}

static std::string llsdText(const std::string& s) {
	uint32_t n = s.size();
	return bigEndian(&n, 4) + s;
}

static std::string llsdString(const std::string& s) {
	return "s" + llsdText(s);
}

static std::string llsdReal(double d) {
	return "r" + bigEndian(&d, 8);
}

static std::string llsdShown(const std::string& v) {
	if( v.size() == 9 && v[0] == 'r' ) {
		double d;
		memcpy(&d, bigEndian(v.data() + 1, 8).data(), 8);
		return num(d);
	}
	return v[0] == 's' ? v.substr(5) : "undefined";
}

static std::string uuidBytes(const std::string& id) {
	std::string out;
	for( size_t i = 0; i + 1 < id.size(); i += id[i] == '-' ? 1 : 2 ) {
		if( id[i] != '-' ) out += (char)std::stoi(id.substr(i, 2), nullptr, 16);
	}
	return out;
}

static std::string le16(size_t n) {
	return std::string{(char)(n & 0xFF), (char)(n >> 8)};
}

// Flags, sequence number, no extra header, then the low-frequency message marker.
static const std::string HEADER("\0\0\0\0\0\0\xFF\xFF", 8);

static std::string chatFromViewer(const std::string& message) {
	// Channel 0 and chat type 1 (normal).
	return HEADER + std::string("\0\x50", 2) + uuidBytes(CLIENT_ID) + uuidBytes(SESSION_ID) +
		le16(message.size()) + message + "\x01" + std::string(4, '\0');
}

static std::string chatFromSimulator(const std::string& from, const std::string& message) {
	// Zero source and owner ids; source type agent, chat type normal, audible; zero position.
	return HEADER + std::string("\0\x8B", 2) + (char)from.size() + from + std::string(32, '\0') +
		"\x01\x01\x01" + std::string(12, '\0') + le16(message.size()) + message;
}

// The message of either chat packet, and for ChatFromSimulator the sender's name.
static std::string chatMessage(const std::string& p, std::string& from) {
	size_t pos = 6 + (unsigned char)p.at(5) + 4;
	if( (unsigned char)p.at(pos - 1) == 139 ) {
		from = p.substr(pos + 1, (unsigned char)p.at(pos));
		pos += 1 + from.size() + 32 + 3 + 12;
	}
	else {
		pos += 32;
	}
	return p.substr(pos + 2, (unsigned char)p.at(pos) | (unsigned char)p.at(pos + 1) << 8);
}

// BasicWrapper
static void debug_output(MonoString* s) {
	show("debug: " + text(s));
}

static void inject_mono_message(MonoArray* msg) {
	std::string from;
	show("sent: " + chatMessage(bytes(msg), from));
}

static void subscribe_to_event(MonoString* name) {
	gEvents.insert(text(name));
}

static void subscribe_to_out_event(MonoString* name) {
	gOutEvents.insert(text(name));
}

static void queue_mono_message(MonoArray* msg, MonoBoolean) {
	std::string from;
	show("queued: " + chatMessage(bytes(msg), from));
}

static void inject_incoming_message(MonoArray* msg) {
	std::string from;
	std::string message = chatMessage(bytes(msg), from);
	show(from + ": " + message);
}

// UIWrapper
static Control& control(MonoString* id) {
	std::string key = text(id);
	Control& c = gControls[key];
	if( c.mName.empty() ) c.mName = key;
	return c;
}

static MonoArray* get_control_value(MonoString* id) {
	return byteArray(control(id).mValue);
}

static void set_control_value(MonoString* id, MonoArray* value) {
	Control& c = control(id);
	c.mValue = bytes(value);
	show("control " + c.mName + " value: " + llsdShown(c.mValue));
}

static MonoBoolean get_control_visibility(MonoString* id) {
	return control(id).mVisible;
}

static MonoString* set_control_visibility(MonoString* id, MonoBoolean visible) {
	Control& c = control(id);
	c.mVisible = visible;
	show("control " + c.mName + (visible ? " visible" : " hidden"));
	return nullptr;
}

static void register_floater(MonoString* name, MonoString* file) {
	gFloaters[text(name)].mFile = text(file);
}

static std::string attribute(const std::string& tag, const std::string& key) {
	size_t at = tag.find(" " + key + "=\"");
	if( at == std::string::npos ) return "";
	at += key.size() + 3;
	return tag.substr(at, tag.find('"', at) - at);
}

// Shows the floater and registers each control of its file that has an id.
static void show_floater(MonoString* name) {
	std::string floater = text(name);
	Floater& f = gFloaters[floater];
	std::ifstream in(gPluginsDir + "/" + f.mFile);
	if( !in ) {
		show("floater " + floater + ": cannot open " + f.mFile);
		return;
	}
	std::stringstream xml;
	xml << in.rdbuf();
	std::string all = xml.str();
	std::replace_if(all.begin(), all.end(), ::isspace, ' ');
	f.mShown = true;
	show("floater " + floater + " shown");
	for( size_t at = all.find('<'); at != std::string::npos; at = all.find('<', at + 1) ) {
		std::string tag = all.substr(at + 1, all.find('>', at) - at - 1);
		std::string id = attribute(tag, "id");
		if( id.empty() ) continue;
		Control& c = gControls[id];
		c.mName = attribute(tag, "name");
		c.mType = tag.substr(0, tag.find_first_of(" /"));
		c.mFloater = floater;
		call("RegisterControl", {str(id), str(c.mName), str(c.mType)});
	}
}

static void hide_floater(MonoString* name) {
	gFloaters[text(name)].mShown = false;
	show("floater " + text(name) + " hidden");
}

static void close_floater(MonoString* name) {
	gFloaters[text(name)].mShown = false;
	show("floater " + text(name) + " closed");
}

static void set_floater_rect(MonoString* name, int x, int y, int x1, int y1) {
	show("floater " + text(name) + " rect " + num(x) + " " + num(y) + " " + num(x1) + " " + num(y1));
}

static void add_new_command_button(MonoString* name, MonoString*, MonoString*, MonoString*, MonoString* execute) {
	gButtons[text(name)].mExecute = text(execute);
}

static void add_button_to_toolbar(MonoString* name, int toolbar, int rank) {
	gButtons[text(name)].mToolbar = toolbar;
	show("toolbar " + num(toolbar) + ": " + text(name) + " added at rank " + num(rank));
}

static void remove_toolbar_button(MonoString* name) {
	gButtons[text(name)].mToolbar = 0;
	show("toolbar: " + text(name) + " removed");
}

static void register_command_handler(MonoString* name) {
	gCommands.insert(text(name));
}

// CameraWrapper
static std::string vec(const float* v) {
	return num(v[0]) + " " + num(v[1]) + " " + num(v[2]);
}

static void set_camera_origin(float x, float y, float z) {
	gCameraOrigin[0] = x, gCameraOrigin[1] = y, gCameraOrigin[2] = z;
	show("camera origin " + vec(gCameraOrigin));
}

static void set_camera_position_and_focus(float x, float y, float z, float x1, float y1, float z1) {
	gCameraPos[0] = x, gCameraPos[1] = y, gCameraPos[2] = z;
	gCameraFocus[0] = x1, gCameraFocus[1] = y1, gCameraFocus[2] = z1;
	show("camera position " + vec(gCameraPos) + " focus " + vec(gCameraFocus));
}

static MonoArray* get_camera_position() {
	return floatArray(gCameraPos);
}

static MonoArray* get_camera_focus() {
	return floatArray(gCameraFocus);
}

static void set_focus_on_avatar(MonoBoolean on_avatar, MonoBoolean animate) {
	gFocusOnAvatar = on_avatar;
	show(std::string("camera focus on avatar ") + (gFocusOnAvatar ? "on" : "off") + (animate ? ", animated" : ""));
}

// SystemWrapper: one table of settings, kept as text
static void setting(MonoString* name, const std::string& value) {
	gSettings[text(name)] = value;
	show("setting " + text(name) + " = " + value);
}

static MonoBoolean get_global_bool_setting(MonoString* name) {
	return gSettings[text(name)] == "true";
}

static void set_global_bool_setting(MonoString* name, MonoBoolean val) {
	setting(name, val ? "true" : "false");
}

static float get_global_float_setting(MonoString* name) {
	return strtof(gSettings[text(name)].c_str(), nullptr);
}

static void set_global_float_setting(MonoString* name, float val) {
	setting(name, num(val));
}

static MonoString* get_global_string_setting(MonoString* name) {
	return str(gSettings[text(name)]);
}

static void set_global_string_setting(MonoString* name, MonoString* val) {
	setting(name, text(val));
}

static int get_global_int_setting(MonoString* name) {
	return atoi(gSettings[text(name)].c_str());
}

static void set_global_int_setting(MonoString* name, int val) {
	setting(name, num(val));
}

#define CALL(wrapper, name) {"MonoMainPlugin." #wrapper "::internal_" #name, (const void*)name}
static const struct {
	const char* mName;
	const void* mFunction;
} INTERNAL_CALLS[] = {
	CALL(BasicWrapper, debug_output), CALL(BasicWrapper, inject_mono_message),
	CALL(BasicWrapper, subscribe_to_event), CALL(BasicWrapper, subscribe_to_out_event),
	CALL(BasicWrapper, queue_mono_message), CALL(BasicWrapper, inject_incoming_message),
	CALL(UIWrapper, get_control_value), CALL(UIWrapper, set_control_value),
	CALL(UIWrapper, get_control_visibility), CALL(UIWrapper, set_control_visibility),
	CALL(UIWrapper, register_floater), CALL(UIWrapper, show_floater), CALL(UIWrapper, hide_floater),
	CALL(UIWrapper, close_floater), CALL(UIWrapper, set_floater_rect),
	CALL(UIWrapper, add_new_command_button), CALL(UIWrapper, add_button_to_toolbar),
	CALL(UIWrapper, remove_toolbar_button), CALL(UIWrapper, register_command_handler),
	CALL(CameraWrapper, set_camera_origin), CALL(CameraWrapper, set_camera_position_and_focus),
	CALL(CameraWrapper, get_camera_position), CALL(CameraWrapper, get_camera_focus),
	CALL(CameraWrapper, set_focus_on_avatar),
	CALL(SystemWrapper, get_global_bool_setting), CALL(SystemWrapper, set_global_bool_setting),
	CALL(SystemWrapper, get_global_float_setting), CALL(SystemWrapper, set_global_float_setting),
	CALL(SystemWrapper, get_global_string_setting), CALL(SystemWrapper, set_global_string_setting),
	CALL(SystemWrapper, get_global_int_setting), CALL(SystemWrapper, set_global_int_setting),
};

// True unless the handler returned false.
static bool passed(MonoObject* result) {
	return !result || *(MonoBoolean*)mono_object_unbox(result);
}

int main(int argc, char** argv) {
	if( argc != 2 ) {
		std::cerr << "usage: viewer PLUGINS_DIR" << std::endl;
		return 2;
	}
	gPluginsDir = argv[1];
	char exe[PATH_MAX];
	ssize_t length = readlink("/proc/self/exe", exe, sizeof exe - 1);
	std::string dir(exe, length > 0 ? length : 0);
	dir = dir.substr(0, dir.rfind('/'));

	mono_config_parse(nullptr);
	gDomain = mono_jit_init_version("viewer", "v4.0.30319");
	for( const auto& c : INTERNAL_CALLS ) {
		mono_add_internal_call(c.mName, c.mFunction);
	}
	// Plugins and MonoMainPlugin find their libraries in the viewer's own folder.
	mono_domain_set_config(gDomain, (dir + "/").c_str(), "viewer.config");
	MonoAssembly* assembly = mono_domain_assembly_open(gDomain, (dir + "/MonoMainPlugin.dll").c_str());
	if( !assembly ) {
		std::cerr << "cannot open " << dir << "/MonoMainPlugin.dll" << std::endl;
		return 1;
	}
	gMainClass = mono_class_from_name(mono_assembly_get_image(assembly), "MonoMainPlugin", "MainPlugin");
	MonoObject* main_plugin = mono_object_new(gDomain, gMainClass);
	mono_runtime_object_init(main_plugin);
	gMainHandle = mono_gchandle_new(main_plugin, true);
	call("Init", {str(gPluginsDir), str(dir)});
	call("SetClientParams", {str(CLIENT_ID), str(SESSION_ID)});

	std::string line, command, rest, head, tail;
	while( std::getline(std::cin, line) && line != "quit" ) {
		split(line, command, rest);
		split(rest, head, tail);
		if( command == "plugins" ) {
			show("plugins: " + text((MonoString*)call("GetRegisteredPlugins", {})));
		}
		else if( command == "run" ) {
			call("RunPlugin", {str(rest)});
		}
		else if( command == "set" ) {
			auto found = std::find_if(gControls.begin(), gControls.end(), [&](const auto& entry) {
				return entry.second.mName == head && gFloaters[entry.second.mFloater].mShown;
			});
			if( found == gControls.end() ) {
				show("no control " + head);
				continue;
			}
			found->second.mValue = found->second.mType == "slider" ? llsdReal(atof(tail.c_str())) : llsdString(tail);
			call("OnControlEvent", {str(found->first), str(tail)});
		}
		else if( command == "command" ) {
			if( gCommands.count(rest) ) call("OnCommandEvent", {str(rest), byteArray("!")});
			else show("no command " + rest);
		}
		else if( command == "button" ) {
			auto found = gButtons.find(rest);
			if( found != gButtons.end() && found->second.mToolbar ) {
				call("OnCommandEvent", {str(found->second.mExecute), byteArray("!")});
			}
			else {
				show("no button " + rest);
			}
		}
		else if( command == "say" ) {
			if( !gOutEvents.count("ChatFromViewer") ||
				passed(call("OnOutMessageEvent", {str("ChatFromViewer"), byteArray(chatFromViewer(rest))})) ) {
				show("sent: " + rest);
			}
		}
		else if( command == "hear" ) {
			if( !gEvents.count("ChatFromSimulator") ||
				passed(call("OnMessageEvent", {str("ChatFromSimulator"), byteArray(chatFromSimulator(head, tail))})) ) {
				show(head + ": " + tail);
			}
		}
		else if( command == "region" ) {
			std::istringstream pairs(rest);
			std::string pair, entries;
			uint32_t count = 0;
			while( pairs >> pair ) {
				size_t equals = pair.find('=');
				entries += "k" + llsdText(pair.substr(0, equals)) +
					llsdString(equals == std::string::npos ? "" : pair.substr(equals + 1));
				count++;
			}
			call("SetRegionFeatures", {byteArray("{" + bigEndian(&count, 4) + entries + "}")});
		}
		else if( !command.empty() ) {
			show("unknown command " + command);
		}
	}
	call("OnShutdownEvent", {});
	return 0;
}
