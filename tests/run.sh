#!/bin/bash
# Each test types commands into build/viewer and checks what it printed: the expected lines must
# come in order, and a line marked ! must not come after the one before it.
cd "$(dirname "$0")/.." || exit 1
passed=0
failed=0

# check NAME "COMMANDS" EXPECTED... (COMMANDS one a line; PLUGINS may name another plugins folder)
check() {
	local name=$1 out rest want ok=1
	out=$(printf '%s\n' "$2" | timeout 60 build/viewer "${PLUGINS:-build/plugins}" 2>&1)
	rest=$out
	shift 2
	for want in "$@"; do
		if [[ $want == !* ]]; then
			[[ $rest == *"${want#!}"* ]] && ok=0
		elif [[ $rest == *"$want"* ]]; then
			rest=${rest#*"$want"}
		else
			ok=0
		fi
		[[ $ok == 0 ]] && echo "FAIL $name: ${want}" && break
	done
	if [[ $ok == 1 ]]; then
		passed=$((passed + 1))
		echo "ok $name"
	else
		failed=$((failed + 1))
		echo "$out" | sed 's/^/  | /'
	fi
}

SHOWN='run TestPlugin'

PLUGINS=$(mktemp -d)
cp build/plugins/* "$PLUGINS"
echo junk > "$PLUGINS/Junk.dll"
check "loading and listing" "plugins" \
	"Failed to load plugin from:$PLUGINS/Junk.dll" "plugins: TestPlugin,"
# A second plugin, its class below an abstract base that the loader must skip
rm "$PLUGINS"/*.dll
printf '%s\n' 'public abstract class SecondBase : MonoMainPlugin.IMonoPlugin {' \
	'public abstract void Init(); public string GetName() { return "Second"; } public void Run() {} }' \
	'public class Second : SecondBase { public override void Init() {} }' > "$PLUGINS/Second.cs"
mcs -target:library -r:build/MonoMainPlugin.dll -out:"$PLUGINS/Second.dll" "$PLUGINS/Second.cs" >/dev/null
check "loading a plugin below an abstract base" "plugins" "plugins: Second,"

# TestPlugin beside Second: subscribers hear of each control once
cp build/plugins/* "$PLUGINS"
check "run toggles the floater" "$SHOWN
run TestPlugin
run TestPlugin
run NoSuchPlugin" \
	"floater mono_demo_floater shown" \
	"Registering control:test_slider,type:slider" "!Registering control:test_slider" \
	"Registering control:test_mono_control,type:button" \
	"Registering control:test_control_value,type:line_editor" \
	"floater mono_demo_floater closed" "floater mono_demo_floater shown" "!Registering control" \
	"!Hello world" "!Exception"
rm -rf "$PLUGINS"
unset PLUGINS

check "slider" "$SHOWN
set test_slider 0.5" \
	"debug: Test slider value:0.5"

check "button shows the line editor's value" "$SHOWN
set test_control_value hi
set test_mono_control 1
set test_mono_control 1" \
	"control test_control_value hidden" "TestPlugin: Hello world! Control value:hi" \
	"control test_control_value visible"

check "commands" "$SHOWN
command Mono.DemoSetValue
command Mono.DemoGetValue
command Mono.Unknown" \
	"control test_slider value: 10" "sent: Control test_slider value:10" "no command Mono.Unknown"

check "region features and toolbar button" "button Mono test
region Fly=yes Build=no
button Mono test" \
	"no button Mono test" "REGION FEATURES" "debug: Fly:yes" "debug: Build:no" "-----END----" \
	"toolbar 5: Mono test added at rank 0" "sent: Command test"

check "chat from the region" "region Fly=yes
hear Ann hello
hear Ann test mono in
hear Ann @toolbars_test test mono in
button Mono test
hear Ann @toolbars_test" \
	"Chat from simulator:hello" "Ann: hello" "Skipping chat" "!Ann: test mono in" \
	"toolbar: Mono test removed" "!Skipping chat" "no button Mono test" \
	"toolbar 6: Mono test added at rank 0" "!Ann: @toolbars_test"

check "chat to the region" "say hello
say test mono" \
	"Chat from viewer:hello" "sent: hello" "Chat from viewer:test mono" \
	"queued: Wrong words, sending another" "queued: ...and another one" "sent: test mono"

check "shutdown" "$SHOWN
quit
plugins" \
	"debug: Shutting down TestPlugin" "floater mono_demo_floater closed" "!plugins:"

echo "$passed passed, $failed failed"
[[ $failed == 0 ]]
