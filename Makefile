# Builds the host library, the OpenMetaverse stand-in and the viewer stand-in into build/, and the
# example plugin with its floater into build/plugins/.
all: build/viewer build/plugins/floater_mono_demo.xml

dlls:
	dotnet build TestPlugin/TestPlugin.csproj -c Release -nologo -v quiet

build/plugins/floater_mono_demo.xml: TestPlugin/floater_mono_demo.xml dlls
	cp $< $@

build/viewer: stubs/viewer/viewer.cpp
	mkdir -p build
	g++ -std=c++17 -O2 -Wall -o $@ $< $$(pkg-config --cflags --libs mono-2)

test: all
	bash tests/run.sh

run: all
	build/viewer build/plugins

clean:
	rm -rf build */obj */bin stubs/*/obj stubs/*/bin

.PHONY: all dlls test run clean
