CREATE TABLE country (id bigint PRIMARY KEY, description text, updated_on timestamp NOT NULL DEFAULT now());
CREATE TABLE currency (id bigint PRIMARY KEY, description text, updated_on timestamp NOT NULL DEFAULT now());
