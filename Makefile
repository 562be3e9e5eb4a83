# Builds the bridge, the ASCOM stand-in and the native host stand-in into build/; `make test` runs the tests.
DOTNET_ROOT ?= $(patsubst %/,%,$(dir $(realpath $(shell which dotnet))))
NETHOST := $(lastword $(sort $(wildcard $(DOTNET_ROOT)/packs/Microsoft.NETCore.App.Host.*/*/runtimes/*/native)))
OUT := build

all: $(OUT)/ascom_host

bridge:
	dotnet build src/ascom_clr_cs.csproj -o $(OUT)

$(OUT)/ascom_clr_cp.dll: stubs/host/ascom_clr_cp.c bridge
	gcc -shared -fPIC -Wl,-soname,ascom_clr_cp.dll -o $@ $<

$(OUT)/ascom_host: stubs/host/host.c $(OUT)/ascom_clr_cp.dll
	gcc -Wall -I$(NETHOST) -o $@ $< $(NETHOST)/libnethost.a $(OUT)/ascom_clr_cp.dll -Wl,-rpath,'$$ORIGIN' -lstdc++ -ldl

test: all
	dotnet test tests/ascom_clr_cs.Tests.csproj

.PHONY: all bridge test
